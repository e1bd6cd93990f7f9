/*
 * Keeps machines in insertion order and, on each Add, synchronously notifies every registered
 * subscriber. A shared static instance is provided.
 */
using System.Collections.Generic;

namespace Cynotor.Config.Machines
{
  public class MachineList
  {
    private List<Machine> _Machines = new List<Machine>();
    /// <summary>
    /// Duplicates are allowed, so a subscriber registered twice is notified twice.
    /// </summary>
    private List<IMachineList> _Subscribers = new List<IMachineList>();
    public void Add(Machine machine)
    {
      _Machines.Add(machine);
      // Subscribing or unsubscribing from inside Added changes this list mid-loop and makes the
      // enumeration throw.
      foreach (IMachineList subscriber in _Subscribers)
      {
        subscriber.Added(machine);
      }
    }

    public int Count { get { return _Machines.Count; } }

    public Machine GetAt(int idx)
    {
      return _Machines[idx];
    }

    public void Subscribe(IMachineList subscriber)
    {
        using (var trace = Ng.LogTrace.CLogTrace.FunctionEntry(1000))
        {
            _Subscribers.Add(subscriber);
        }
    }

    public void Unsubscribe(IMachineList subscriber)
    {
        using (var trace = Ng.LogTrace.CLogTrace.FunctionEntry(1000))
        {
            _Subscribers.Remove(subscriber);
        }
    }
    internal static readonly MachineList Instance = new MachineList();
  }
}
