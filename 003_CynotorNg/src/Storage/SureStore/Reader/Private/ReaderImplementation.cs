/*
 * Wraps each message read from a System.Messaging queue together with its transaction, decodes its
 * byte body into a new TMessage, and passes Commit, Abort and CommitToFailedQueue back to the
 * reader instance that produced it. A registry-backed marker per queue and message id records
 * which messages are being handled, so a later call can detect a marker that was never removed.
 * The reader facade only checks the opaque references it is given and forwards start, cancel and
 * in-flight queries to the SureStore or reader instance behind them.
 */
using System;
using Cynotor.Ng.LogTrace;
using System.Messaging;
using System.IO;
using Cynotor.Ng.Messaging;
using System.Collections.Concurrent;
using Cynotor.Ng.Storage.SureStore.Private;
using Microsoft.Win32;

namespace Cynotor.Ng.Storage.SureStore.Reader.Private
{
  class DataImplementation<TMessage> : Data<TMessage> where TMessage : Messaging.CMessage, new()
  {
    /// <summary>
    /// Decoding runs last, after every field is set; the body is cast to byte[], so a body of any
    /// other type throws here and no Data object is produced.
    /// </summary>
    public DataImplementation(IReaderInstance<TMessage> interfaceReaderInstance, System.Messaging.Message message, System.Messaging.MessageQueueTransaction transaction, bool fromRetryQueue)
    {
      _Transaction = transaction;
      _Interface = interfaceReaderInstance;
      _MqMessage = message;
      _Message = new TMessage();
      FromRetryQueue = fromRetryQueue;
      _Message.Decode((byte[])_MqMessage.Body);
    }

    TMessage _Message;

    IReaderInstance<TMessage> _Interface;

    MessageQueueTransaction _Transaction;

    Message _MqMessage;

    public TMessage Message
    {
      get { return _Message; }
    }

    public Message MqMessage
    {
      get { return _MqMessage; }
    }

    public MessageQueueTransaction Transaction
    {
      get { return _Transaction; }
    }

    /// <summary>
    /// Set only by the constructor, so the callback can tell a message taken from the retry queue
    /// apart from others.
    /// </summary>
    public bool FromRetryQueue { get; private set; }

    /// <summary>
    /// Each settle method only hands this object to the reader instance, which does the queue work
    /// with the stored transaction; the FwFunctionEntry scope traces entry and exit around the
    /// call.
    /// </summary>
    public void Abort()
    {
      using(CLogTrace.FwFunctionEntry(Activity.SureStore, this)){
        _Interface.Abort(this);
      }
    }

    /// <summary>
    /// Same as Abort, but also passes a retry delay in milliseconds to the reader instance.
    /// </summary>
    public void Abort(int RetryTimeMilliSeconds)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SureStore, this)) {
        _Interface.Abort(this, RetryTimeMilliSeconds);
      }
    }

    public void Commit()
    {
      using (CLogTrace.FwFunctionEntry(Activity.SureStore, this)) {
        _Interface.Commit(this);
      }
    }

    public void CommitToFailedQueue()
    {
      using (CLogTrace.FwFunctionEntry(Activity.SureStore, this)) {
        _Interface.CommitToFailedQueue(this);
      }
    }

  }


  /// <summary>
  /// A marker is an empty key at RootKey\queue\messageId under HKEY_CURRENT_USER, and its existence
  /// alone is the flag; backslashes in the id become underscores so the id stays one key level,
  /// e.g. id a\b on queue q gives RootKey\q\a_b.
  /// </summary>
  public class MqCrashProtection
  {
    private static readonly string RootKey = @"Software\Cynotor Systemen BV\CynotorNgFramework\SureStore";

    /// <summary>
    /// Returns true only when the key opens; a missing key or any exception while opening counts as
    /// not pending.
    /// </summary>
    public static bool WasMessagePending(string sQueueName, string MessageId)
    {
      string KeyNameMessagePending = string.Format(@"{0}\{1}\{2}", RootKey, sQueueName, MessageId.Replace('\\', '_'));

      try {
        var r = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(KeyNameMessagePending);
        if (r == null) {
          return false;
        }
        r.Close();
        return true;
      }
      catch {
        return false;
      }
    }

    /// <summary>
    /// Errors are only logged under the shared lock, so marking does not throw a registry failure
    /// to the caller.
    /// </summary>
    public static void MarkMessagePending(string sQueueName, string MessageId)
    {
      string KeyNameMessagePending = string.Format(@"{0}\{1}\{2}", RootKey, sQueueName, MessageId.Replace('\\', '_'));
      try {
        CreateKeyPath(KeyNameMessagePending);
      }
      catch (Exception e) {
        lock (cynotor.ng.synchronization) {
          cynotor.ng.logtrace.Log("MqCrashProtection.MarkMessagingPending failed to create key {0} error:{1}", KeyNameMessagePending, e.Message);
        }
      }
    }

    /// <summary>
    /// Deletes the message key first, then tries the queue key; DeleteSubKey throws while a key
    /// still has subkeys, so the queue container disappears only once its last marker is gone.
    /// </summary>
    public static void UnmarkMessagePending(string sQueueName, string MessageId)
    {
      string KeyNameMessagePending = string.Format(@"{0}\{1}\{2}", RootKey, sQueueName, MessageId.Replace('\\', '_'));
      string KeyNameMessageRoot = string.Format(@"{0}\{1}", RootKey, sQueueName);

      try {
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(KeyNameMessagePending);
      }
      catch {
        lock (cynotor.ng.synchronization) {
          cynotor.ng.logtrace.Log("MqCrashProtection.UnmarkMessagingPending failed to remove key {0}", KeyNameMessagePending);
        }
      }
      try {
        // only delete the container when empty!
        Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(KeyNameMessageRoot);
      }
      catch {
        // Expect to fail when the resp key is not empty. Does not matter since it does not have to be removed.
      }
    }

    /// <summary>
    /// Creates the path one level at a time, e.g. A\B\C creates or opens A, then A\B, then A\B\C,
    /// closing each handle; a failure at one level is ignored and deeper levels are still tried.
    /// </summary>
    private static void CreateKeyPath(string KeyPath)
    {
      var keys = KeyPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
      string Path = "";
      foreach (string key in keys) {
        Path += key;
        try {
          Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Path).Close();
        }
        catch {
        }
        Path += "\\";
      }
    }
  }

  /// <summary>
  /// Callers hold the references this class hands out as plain objects; each method casts them back
  /// and throws ArgumentException when the cast fails.
  /// </summary>
  class ReaderImplementation : Reader
  {
    public int InFlight(object systemReferenceReader)
    {
      ReaderInstance ri = systemReferenceReader as ReaderInstance;
      if (ri != null) {
        // The count comes straight from the reader instance.
        return ri.Count;
      }
      throw new ArgumentException("systemReferenceSureStore is not a valid SureStore reference");
    }

    public void Start<TMessage>(object systemReferenceSureStore, IReader<TMessage> interfaceReader, object clientReference, out object systemReferenceReader) where TMessage : Messaging.CMessage, new()
    {
      using (CLogTrace.FwFunctionEntry(Activity.SureStore, this)) {
        // The cast succeeds only for a store created with the same TMessage; otherwise
        // ArgumentException is thrown and no reader is started.
        SureStoreInstance<TMessage> ssr = systemReferenceSureStore as SureStoreInstance<TMessage>;

        if (ssr != null) {
          ssr.StartReader(interfaceReader, clientReference, out systemReferenceReader);
        }
        else {
          throw new ArgumentException("systemReferenceSureStore is not a valid SureStore reference");
        }
      }
    }

    public void Cancel(object systemReferenceReader)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SureStore, this)) {
        ReaderInstance ri = systemReferenceReader as ReaderInstance;
        if (ri != null) {
          ri.CancelAndDestroy();
        }
        else {
          throw new ArgumentException("systemReferenceReader is not a valid SureStoreReader reference");
        }
      }
    }

    internal static ReaderImplementation Instance = new ReaderImplementation();
  }
}
