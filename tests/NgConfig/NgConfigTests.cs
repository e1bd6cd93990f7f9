using Cynotor.Ng.Configuration.Private;
using NgConfig.gui.Data;
using Xunit;

namespace Cynotor.Tests.NgConfig
    {
    /// <summary>
    /// 007's InstanceTrace, which ConfigTree.ReadActivities fills from an instance's activity nodes and the trace window
    /// writes back. GuiNode, GuiNodeList and DoubleConfig hold the WPF ConfigTree and do not load under Mono.
    /// </summary>
    public class NgConfigTests
        {
        [Fact]
        public void TraceSwitchesFollowTheInstanceLanguage()
            {
            // an activity node's number, as ReadActivities hands it, for a C++ instance
            var trace = new InstanceTrace { LanguageType = ManagementServiceMessage.EApplicationLanguage.eCplusplus };
            trace.SetActivityValue(7, true);
            Assert.True(trace.FcrActivity);
            Assert.Equal("Fcr", trace.GetActivityName(7));
            Assert.Equal(109, trace.GetActivityByName("KafkaLibrary"));

            // the same numbers mean other switches for a C# instance
            trace.LanguageType = ManagementServiceMessage.EApplicationLanguage.eCsharp;
            trace.SetActivityValue(109, true);
            Assert.True(trace.KafkaLibraryActivity);
            Assert.Equal("KafkaNet", trace.GetActivityName(109));
            }
        }
    }
