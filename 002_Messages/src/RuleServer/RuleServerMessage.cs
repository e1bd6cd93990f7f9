/*
 * Declares an empty message class marked obsolete in favour of RuleProcessorNgMessage.
 */
using Cynotor.Ng.Messaging;

namespace RuleServer
{
  [System.Obsolete("Please use RuleProcessorNgMessage")]
  public class RuleServerMessage
  {
  }
}
