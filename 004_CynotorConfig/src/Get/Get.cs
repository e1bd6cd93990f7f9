using System;
using System.Collections.Generic;
using Cynotor.Config.Portal.ManagementService;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Config.Get
{
	/// <summary>
	/// Contains function used to Get the configruation data
	/// </summary>
	public class Get : IBase
	{
		private IGet _Interface;
		private object _ClientReference;

		internal static readonly Get Instance = new Get();

		/// <summary>
		/// Start a Get config request 
		/// </summary>
		/// <param name="managementServerName">Name of the ManagementService according to ServerList used</param>
		/// <param name="key">The key path to get. To get entire tree start with ''</param>
		/// <param name="Interface">An instance of a IGet that may receive callback from this class</param>
		/// <param name="ClientReference">Reference given back with a callback. Use this so that you know which request the callback comes from</param>
		/// <param name="SystemReference">An object that represents the request internally. Used when calling functions in this class.</param>
		/// <returns>The result from starting the request</returns>
		public bool Start(string managementServerName, string key, IGet Interface, object ClientReference,
			out object SystemReference)
		{
			using (CLogTrace.FunctionEntry(1000))
			{
				var Message = new ManagementServiceMessage();
				Message.CMessageType.Present = true;
				Message.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_GET_CONFIG;
				Message.ieKey.Present = true;
				Message.ieKey.sKey = key;

				var IBase = new Get { _Interface = Interface, _ClientReference = ClientReference };

				return Base.Start(managementServerName, Message, IBase, out SystemReference);
			}
		}

        /// <summary>
        /// Start a Get config request 
        /// </summary>
        /// <param name="managementServerName">Name of the ManagementService according to ServerList used</param>
        /// <param name="keys">A list of key paths to get. To get entire tree let one of the keys be ''</param>
        /// <param name="Interface">An instance of a IGet that may receive callback from this class</param>
        /// <param name="ClientReference">Reference given back with a callback. Use this so that you know which request the callback comes from</param>
        /// <param name="SystemReference">An object that represents the request internally. Used when calling functions in this class.</param>
        /// <returns>The result from starting the request</returns>
        public bool Start(string managementServerName, List<string> keys, IGet Interface, object ClientReference, out object SystemReference)
        {
            using (CLogTrace.FunctionEntry(1000))
            {
                var Message = new ManagementServiceMessage();
                Message.CMessageType.Present = true;
                Message.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_GET_CONFIG;
                foreach (string str in keys)
                {
                    var keyArrayElement = new ManagementServiceMessage.KeyArrayElement();
                    keyArrayElement.sKey = str;
                    keyArrayElement.Present = true;
                    Message.arrKeyArray.Add(keyArrayElement);
                }
                var IBase = new Get {_Interface = Interface, _ClientReference = ClientReference};

                return Base.Start(managementServerName, Message, IBase, out SystemReference);
            }
        }

        /// <summary>
        /// Cancels an ongoing Get config request 
        /// </summary>
        /// <param name="SystemReference">An object that represents the request to cancel</param>
        public void Cancel(object SystemReference)
        {
            using (CLogTrace.FunctionEntry(1000))
            {
                Base.Cancel(SystemReference);
            }
        }

		#region internal classes (IBase)

		void IBase.Success(ManagementServiceMessage message)
		{
			using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
			{
				// A reply with neither a single key nor a key array cannot be mapped back to the
				// request.
				if (!message.ieKey.Present && !message.arrKeyArray.Present)
				{
					_Interface.Failed(this, _ClientReference, "Received a result from GetConfig, with empty lists. 1");
				}
				else
				{
                    if ((!message.ieKey.Present) && (message.arrKeyArray.Present))
                    {
                        NodeList nodeLists = message;
                        var target = new NodeList();
                        if (message.arrKeyArray.Count < 1)
                        {
                            _Interface.Failed(this, _ClientReference, "Received a result from GetConfig, with empty lists. 2");
                        }
                        else
                        {
                            string[] tkey = message.arrKeyArray[0].sKey.Value.Split(new[] { '\\' });
                            // One root with one child: walks down one level per non-empty key
                            // segment, e.g. "\A\B" descends twice, stopping early if a level is
                            // empty.
                            if (nodeLists.Count == 1 && nodeLists[0].SubNodes.Count == 1)
                            {
                                tkey = message.arrKeyArray[0].sKey.Value.Split(new[] { '\\' });

                                foreach (var shortkey in tkey)
                                {
                                    if (nodeLists.Count == 0)
                                        break;

                                    if (!String.IsNullOrEmpty(shortkey.Trim()))
                                    {
                                        // Always follows the first child; a value node there, if
                                        // the key ran that deep, has no SubNodes and ends the walk.
                                        nodeLists = nodeLists[0].SubNodes ?? new NodeList();
                                    }
                                }

                                target.AddRange(nodeLists);
                            }
                            else if (nodeLists.Count == 1 && nodeLists[0].SubNodes.Count > 1)
                            {
                                foreach (Node node in nodeLists[0].SubNodes)
                                {
                                    target.Add(node);
                                }
                            }
                            else if (nodeLists.Count > 1)
                            {
                                tkey = message.arrKeyArray[0].sKey.Value.Split(new[] { '\\' });
                                target.AddRange(nodeLists);
                            }
                            
                            target.SortByName();
                            _Interface.Success(this, _ClientReference, target, tkey);
                        }
                        
                    }
                    else
                    {
						// Single-key reply: walks down per non-empty segment of the returned key,
						// so the callback gets the level under that key.
						NodeList nodeLists = message;
                        // Exact result, like the response from GetConfig where key = "\\Tooling\\..."
                        string[] tkey = message.ieKey.sKey.Value.Split(new[] { '\\' });

                        foreach (var shortkey in tkey)
                        {
                            if (nodeLists.Count == 0)
                                break;

                            if (!String.IsNullOrEmpty(shortkey.Trim()))
                            {
                                nodeLists = nodeLists[0].SubNodes ?? new NodeList();
                            }
                        }
						nodeLists.SortByName();
                        // tkey is handed back so the caller knows which key the list belongs to.
                        _Interface.Success(this, _ClientReference, nodeLists, tkey);
                    }
				}
			}
		}

		void IBase.Failed(string Description)
		{
			using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
			{
				_Interface.Failed(this, _ClientReference, Description);
			}
		}

		#endregion
	}
}
