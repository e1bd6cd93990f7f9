using System;
using System.Collections.Generic;
using System.Linq;

namespace Cynotor.Ng.LogTrace
{
    public static class Trace
    {
        private static List<bool> ApplicationPartTracestatus;
        static public Boolean Enabled(ApplicationPart applicationPart)
        {
            if (!cynotor.ng.logtrace.TraceEnabled)
            {
                return false;
            }

            // Parts beyond the list, or any part before the first Enable call, count as disabled.
            return ApplicationPartTracestatus != null && (Int32)applicationPart < ApplicationPartTracestatus.Count && ApplicationPartTracestatus[(Int32)applicationPart];
        }
        /// <summary>
        /// Used to shorten switches where the applicationPart is always 
        /// ApplicationPart.Framework. see also Trace.Enabled(applicationPart, activity)
        /// </summary>
        /// <param name="activity">Specifies the activity within the applicationPart</param>
        /// <returns>true if the activity and applicationPart is enabled</returns>
        internal static Boolean FwEnabled(Activity activity)
        {
            return Enabled(ApplicationPart.Framework, (int)activity);
        }
        public static Boolean Enabled(ApplicationPart applicationPart, Activity activity)
        {
        	return Enabled(applicationPart, (int)activity);
        }
        public static Boolean Enabled(ApplicationPart applicationPart, Enum activity)
        {
        	return Trace.Enabled(applicationPart, System.Convert.ToInt32(activity));
        }
        public static Boolean Enabled(ApplicationPart applicationPart, int activity)
        {
            if (!cynotor.ng.logtrace.TraceEnabled)
            {
                return false;
            }
            if (!Enabled(applicationPart))
            {
                return false;
            }
            // For Framework, and for Application or FrameworkUtilities when an activity enum is
            // configured, unknown activities default to off. For all other parts they default to
            // on.
            if (applicationPart == ApplicationPart.Framework ||
            // FrameworkUtilities and Application are special. By default they are enabled to trace
            // if no activity enum is specified i the init parameters. If they are specified then they
            // are attempted to enable by default but can be disabled withut editing the init parameters
                ((applicationPart == ApplicationPart.Application && cynotor.InitParameters.ApplicationTraceActivityEnumType != null)
                ||
                (applicationPart == ApplicationPart.FrameworkUtilities && cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null))
                )
            {
                if (TraceStatus[(int)applicationPart] == null || TraceStatus[(int)applicationPart].Count <= activity)
                {
                    return false;
                }
            }
            else
            {
                if (TraceStatus[(int)applicationPart] == null || TraceStatus[(int)applicationPart].Count <= activity)
                {
                    return true;
                }
            }
            
            return TraceStatus[(int)applicationPart][activity];
        }
        public static void Enable(ApplicationPart applicationPart, Boolean enable)
        {
            if (ApplicationPartTracestatus == null)
            {
                ApplicationPartTracestatus = new List<bool>();
            }
            // Fills every missing slot up to the requested part with true. The FrameworkUtilities
            // slot starts as false when no utilities activity enum is configured.
            while (ApplicationPartTracestatus.Count <= (Int32)applicationPart)
            {
                if (ApplicationPartTracestatus.Count == (Int32)ApplicationPart.FrameworkUtilities && cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType == null)
                {
                    ApplicationPartTracestatus.Add(false);
                }
                else
                {
                    ApplicationPartTracestatus.Add(true);
                }
            }
            ApplicationPartTracestatus[(int)applicationPart] = enable;
            if (TracingChanged != null)
            {
                TracingChanged(cynotor.ng.logtrace, new TraceChangedEventArgs(applicationPart, enable));
            }
        }

        public static void Enable(ApplicationPart applicationPart, Activity activity, Boolean enable)
        {
        	Enable(applicationPart , (int) activity, enable);
        }
        public static void Enable(ApplicationPart applicationPart, Enum activity, Boolean enable)
		{
        	Enable(applicationPart , System.Convert.ToInt32(activity), enable);
        }
        
        public static void Enable(ApplicationPart applicationPart, int activity, Boolean enable)
        {
            if (TraceStatus[(int)applicationPart] == null)
            {
                TraceStatus[(int)applicationPart] = new List<bool>();
            }
            // New activity slots take the default for this part before the requested slot is set.
            while (TraceStatus[(int)applicationPart].Count <= activity)
            {
                TraceStatus[(int)applicationPart].Add(
                // FrameworkUtilities and Application are special. By default they are enabled to trace
                // if no activity enum is specified i the init parameters. If they are specified then they
                // are attempted to enable by default but can be disabled withut editing the init parameters
                    !(applicationPart == ApplicationPart.Framework
                    ||
                    (applicationPart == ApplicationPart.Application && cynotor.InitParameters.ApplicationTraceActivityEnumType != null)
                    ||
                    (applicationPart == ApplicationPart.FrameworkUtilities && cynotor.InitParameters.UtilitiesFrameworkTraceActivityEnumType != null))
                    );
            }
            TraceStatus[(int)applicationPart][activity] = enable;
            if (TracingChanged != null)
            {
                TracingChanged(cynotor.ng.logtrace, new TraceChangedEventArgs(applicationPart, activity, enable));
            }
        }

        static Trace()
        {
            // One slot per ApplicationPart value, indexed by its integer value, so the enum values
            // must be non-negative.
            TraceStatus = new List<bool>[Enum.GetValues(typeof(ApplicationPart)).Cast<int>().Max() + 1];
        }

        static internal event EventHandler<TraceChangedEventArgs> TracingChanged;
        static private List<bool>[] TraceStatus;
    }

    internal class TraceChangedEventArgs : EventArgs
    {
        public readonly ApplicationPart ApplicationPart;
        public readonly int? Activity;
        public readonly Boolean Enabled;

        internal TraceChangedEventArgs(ApplicationPart ApplicationPart, Boolean Enabled)
        {
            this.ApplicationPart = ApplicationPart;
            this.Enabled = Enabled;
        }
        internal TraceChangedEventArgs(ApplicationPart ApplicationPart, int Activity, Boolean Enabled)
        {
            this.ApplicationPart = ApplicationPart;
            this.Activity = Activity;
            this.Enabled = Enabled;
        }
    }

    /// <summary>
    /// Sử dụng class CTracer để đảm bảo phương thức chỉ được gọi khi cần,
    /// bạn có thể sử dụng đối tượng CTraceDisable để tránh một lạm dụng phổ biến,
    /// sử dụng tại thời điểm đầu của phương thức. Nếu bạn cần để phương thức thực thi
    /// khi dos attack, DoS attacks, hoặc tương tự. Khi đối tượng tràn khỏi phạm vi thì rollback
    /// trwongrr hợp disable đành phải sử dụng trường hợp cần dùng. Nếu tracing vẫn không hoạt động
    /// bợi bởi vì unsignal hoặc disposed, các đối tượng tracer vẫn cho phép thực thi
    /// theo bình thường
    /// </summary>
    public sealed class TraceDisabler : IDisposable
    {
        /// <summary>
        /// Khi tracing được disable, biến này chia sẻ giữa tất cả các đối tượng disabler
        /// và chỉ có khi cả hai đối tượng disable cạnh tranh trên cùng 1 thời điểm sẽ tạo thành sự cố ở tracing flag
        /// </summary>
        static int _refcount;
        /// <summary>
        /// Khi đối tượng được tao71 nó chỉ có vai chò dispose tracing flag.
        /// Khi nó được dispose, nó trả tracing flag lại nếu cần thiết
        /// </summary>
        static bool _Active;

        public static bool Active
        {
            get { return TraceDisabler._Active; }
            private set { TraceDisabler._Active = value; }
        }

        /// <summary>
        /// Khi đối tượng được tạo ra, nó sẽ disable trace flag và đếm số đối tượng.
        /// Nếu đây là biến flag duy nhất tồn tại thì nó sẽ disable tracing.
        /// Nếu nó tìm thấy tracing flag đã disable thì việc kiểm tra sẽ bỏ qua không
        /// hoạt động. Không thể remove disable 
        /// </summary>
        public TraceDisabler()
        {
            // Only the outermost disabler changes the global flag. Nested ones just count. The
            // counter is not synchronized.
            if (_refcount++ == 0)
            {
                if (cynotor.ng.logtrace.TraceEnabled)
                {
                    cynotor.ng.logtrace.TraceEnabled = false;
                    Active = true;
                }
            }
        }
        /// <summary>
        /// Kiểm trừ phương thức đối số 1
        /// </summary>
        /// <param name="DisableCondition">true- disble, false - enabled eg TraceOn</param>
        public TraceDisabler(bool DisableCondition)
        {
            // The condition is checked only by the outermost instance. An inner one has no effect
            // on the flag.
            if (_refcount++ == 0)
            {
                if (DisableCondition)
                {
                    if (cynotor.ng.logtrace.TraceEnabled)
                    {
                        cynotor.ng.logtrace.TraceEnabled = false;
                        Active = true;
                    }
                }
            }
        }
        /// <summary>
        /// Khi đối tượng được dispose, nó sẽ giảm caounter  khi đó nếu tracing bị disable
        /// đối tượng sẽ tự enable nó, nhưng nó có trách nhiệm để disable.
        /// </summary>
        public void Dispose()
        {
            // The flag is restored only when the last disabler is disposed, and only if one of
            // them actually turned tracing off.
            if (--_refcount == 0 && Active)
            {
                cynotor.ng.logtrace.TraceEnabled = true;
                Active = false;
            }
            GC.SuppressFinalize(this);
        }
    }

    ///<summary>
    /// Sử dụng Tracer này để force bộ trace của bạn nếu cần theo một
    /// cách phổ biến có thể là trace DoS attacks hoặc tương tự. Hoặc nếu không
    /// docstring best practices dispose tại thời điểm đầu phương thức vì khi đối tượng
    /// tràn khỏi phạm vi, trace lại rollback vê ban đầu. Nếu tracing vẫn không hoạt động.
    /// Nếu tracing không hoạt động được bởi vì không enable hoặc dispose
    /// đối tượng vẫn tiếp tục để tracing function
    /// </summary>
    public sealed class TraceEnabler : IDisposable
    {

        bool _TraceEnabled;
        bool _ApplicationPartEnabled;
        bool _ActivityEnabled;

        /// <summary>
        /// Khi đối tượng được tạo ra, nó sẽ enable application part cùng
        /// với tracing
        /// </summary>
        public TraceEnabler()
        {
            // The prior states are captured so that Dispose can undo only what this instance
            // changed.
            _TraceEnabled = cynotor.ng.logtrace.trace.Enabled;
            if (!_TraceEnabled )
            {
                cynotor.ng.logtrace.TraceEnabled = true;
            }
            _ApplicationPartEnabled = Trace.Enabled(ApplicationPart.Framework );
            _ActivityEnabled = Trace.Enabled(ApplicationPart.Framework , Activity.General);
            if (!_ApplicationPartEnabled)
            {
                Trace.Enable(ApplicationPart.Framework, true);
            }
            if (!_ActivityEnabled)
            {
                Trace.Enable(ApplicationPart.Framework, Activity.General, true);
            }
        }

        /// <summary>
        /// Khi  đối tượng được dispose, nó sẽ giảm đem counter và nếu đối tượng khi đó bị disable,
        /// nó cũng sẽ enable có trách nhiệm disable nó.
        /// </summary>
        public void Dispose()
        {
            if (!_ApplicationPartEnabled)
            {
                Trace.Enable(ApplicationPart.Framework , false);
            }
            if (!_TraceEnabled )
            {
                cynotor.ng.logtrace.trace.Enabled = false;
            }
            if (!_ActivityEnabled)
            {
                Trace.Enable(ApplicationPart.Framework , Activity.General, false);
            }
            GC.SuppressFinalize(this);
        }
    }
}
