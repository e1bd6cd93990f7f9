/*
 * Turns lists of insert and delete actions into one configuration message for a management server,
 * and reports the outcome to the caller's ISet callback. Start converts each action that has a
 * value into an integer or string data element according to its type code. It then hands the
 * message to Portal.ManagementService.Base together with a new child Set that holds the callback
 * and client reference. When the portal calls the child's IBase methods, the child forwards
 * success or failure to the caller's ISet. Cancel passes the reference that Start returned back to
 * the portal.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Configuration.Private;
using System;
using System.Collections.Generic;

namespace Cynotor.Config.Set
{
    public class Set : Portal.ManagementService.IBase
    {
        /// <summary>
        /// Assigned only on the child Set built by Start, and read by the IBase callbacks.
        /// </summary>
        private ISet    _Interface;
        private Object  _ClientReference;
        /// <summary>
        /// Returns whatever Base.Start returns, and SystemReference is the handle Cancel expects.
        /// Both lists must be non-null, because foreach over null throws NullReferenceException.
        /// </summary>
        public Boolean Start(String managementServerName, List<CommitAction> InsertElements, List<CommitAction> DeleteElements, ISet Interface, Object ClientReference, out Object SystemReference)
        {
            using (var trace = Ng.LogTrace.CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                ManagementServiceMessage managementServiceMessage = new ManagementServiceMessage();
                managementServiceMessage.CMessageType.Present = true;
                // Every insert and delete goes into this one message, so all changes are sent in a
                // single request.
                managementServiceMessage.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_CONFIGURATION;

                foreach (CommitAction elemIns in InsertElements)
                {
                    // Actions with a null Value are skipped whatever their type.
                    if (elemIns.Value != (string)null)
                    {
                        #region integer
                        // Type code 1 maps to an integer element, 2 to a plain string and 3 to a
                        // string flagged for encryption. Any other code is dropped silently.
                        if (Node.ActionType.GetIntValue(elemIns.Type).Equals(1))
                        {
                            ManagementServiceMessage.IntDataElement intData = new ManagementServiceMessage.IntDataElement();
                            intData.eOperation = ManagementServiceMessage.EOperation.eO_INSERT;
                            intData.sKey = elemIns.Path;
                            intData.sValueName = elemIns.Name;
                            // Convert.ToInt32 throws FormatException on non-numeric text and
                            // OverflowException beyond the Int32 range, which ends Start before
                            // anything is sent. For example, "42" gives 42.
                            intData.iData = Convert.ToInt32(elemIns.Value);
                            managementServiceMessage.arrIntData.Add(intData);

                            CLogTrace.Instance.Trace("Insert integer node with path: {0}, key: {1}, value: {2}", elemIns.Path, elemIns.Name, elemIns.Value);
                        }
                        #endregion
                        #region string
                        else if (Node.ActionType.GetIntValue(elemIns.Type).Equals(2) ||
                                 Node.ActionType.GetIntValue(elemIns.Type).Equals(3))
                        {
                            ManagementServiceMessage.StringDataElement stringData = new ManagementServiceMessage.StringDataElement();
                            stringData.eOperation = ManagementServiceMessage.EOperation.eO_INSERT;
                            stringData.sKey = elemIns.Path;
                            stringData.sValueName = elemIns.Name;
                            stringData.sData = Convert.ToString(elemIns.Value);
                            // For code 3 the element is flagged for encryption and also carries
                            // the action's IsAlreadyEncrypted flag.
                            if (Node.ActionType.GetIntValue(elemIns.Type).Equals(3))
                            {
                                stringData.bEncrypt = true;
                                stringData.bIsAlreadyEncrypted = elemIns.IsAlreadyEncrypted;
                            }
                            else
                                stringData.bEncrypt = false;
                            stringData.bHideFromTrace = false;
                            managementServiceMessage.arrStringData.Add(stringData);

                            // Values flagged for encryption appear as *** in this trace line
                            // instead of their text.
                            CLogTrace.Instance.Trace("Insert {0} string node with path: {1}, key: {2}, value: {3}",
                                                                   stringData.bEncrypt ? "encrypted" : "", elemIns.Path, elemIns.Name, stringData.bEncrypt ? "***" : elemIns.Value);
                        }
                        #endregion
                    }
                }

                // Deletes use the same type-code mapping and skip null values in the same way, but
                // with eO_DELETE as the operation.
                foreach (CommitAction elemDel in DeleteElements)
                {
                    if (elemDel.Value != null)
                    {
                        #region integer
                        if (Node.ActionType.GetIntValue(elemDel.Type).Equals(1))
                        {
                            ManagementServiceMessage.IntDataElement intData = new ManagementServiceMessage.IntDataElement();
                            intData.eOperation = ManagementServiceMessage.EOperation.eO_DELETE;
                            intData.sKey = elemDel.Path;
                            intData.sValueName = elemDel.Name;
                            intData.iData = Convert.ToInt32(elemDel.Value);
                            managementServiceMessage.arrIntData.Add(intData);

                            CLogTrace.Instance.Trace("Delete integer node with path: {0}, key: {1}, value: {2}", elemDel.Path, elemDel.Name, elemDel.Value);
                        }
                        #endregion
                        #region string
                        else if (Node.ActionType.GetIntValue(elemDel.Type).Equals(2) ||
                                 Node.ActionType.GetIntValue(elemDel.Type).Equals(3))
                        {
                            ManagementServiceMessage.StringDataElement stringData = new ManagementServiceMessage.StringDataElement();
                            stringData.eOperation = ManagementServiceMessage.EOperation.eO_DELETE;
                            stringData.sKey = elemDel.Path;
                            stringData.sValueName = elemDel.Name;
                            stringData.sData = Convert.ToString(elemDel.Value);
                            if (Node.ActionType.GetIntValue(elemDel.Type).Equals(3))
                                stringData.bEncrypt = true;
                            else
                                stringData.bEncrypt = false;

                            stringData.bHideFromTrace = false;
                            managementServiceMessage.arrStringData.Add(stringData);

                            CLogTrace.Instance.Trace("Delete {0} string node with path: {1}, key: {2}, value: {3}",
                                                                   stringData.bEncrypt ? "encrypted" : "", elemDel.Path, elemDel.Name, stringData.bEncrypt ? "***" : elemDel.Value);
                        }
                        #endregion
                    }
                }

                // Each request gets a fresh Set, so outstanding requests keep separate callbacks
                // and client references instead of overwriting shared fields.
                Set Child = new Set();
                    Child._Interface = Interface;
                    Child._ClientReference = ClientReference;

                CLogTrace.Instance.Trace("Sending to Managementservice: {0}", managementServerName);
                // The child is the IBase target, so the portal's outcome reaches the caller only
                // through it.
                return Portal.ManagementService.Base.Start(managementServerName,
                                                     managementServiceMessage,
                                                     Child,
                                                     out SystemReference);
            }
        }

        public void Cancel(Object SystemReference)
        {
            using (var trace = Ng.LogTrace.CLogTrace.FunctionEntry(1000))
            {
                Portal.ManagementService.Base.Cancel(SystemReference);
            }
        }
        #region cynotor.framework.portal.managementservice.ibase implementation
        /// <summary>
        /// Runs on the child. The reply message is discarded, and the child itself is passed to the
        /// caller as the system reference.
        /// </summary>
        void Portal.ManagementService.IBase.Success(ManagementServiceMessage message)
        {
            _Interface.Success(this, _ClientReference);
        }

        void Portal.ManagementService.IBase.Failed(String Description)
        {
            _Interface.Failed(this, _ClientReference, Description);
        }
        #endregion
        /// <summary>
        /// Start reads no state of the instance it is called on, so this shared instance can issue
        /// requests.
        /// </summary>
        internal static readonly Set Instance = new Set();
 }
}
