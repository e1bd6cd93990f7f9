using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows;
using Cynotor.Ng.Stoppable.Private;
using Cynotor.Ng.Properties;

namespace Cynotor.Ng.Stoppable
{
    /// <summary>
    /// inherit from this class if you want full control of stopping
    /// </summary>
    public abstract class StoppableBase : StoppableInstance
    {
        /// <summary>
        /// User classes always get LevelUser plus the user level as their stop level.
        /// </summary>
        public StoppableBase(UserStopLevel userLevel) : 
            base(StoppableInstanceLevel.LevelUser, userLevel)
        {
        }
    }
}
namespace Cynotor.Ng.Stoppable.Private
{
    /// <summary>
    /// This class needs to be inherited by a class that must be stopped using the
    /// main vsnframework
    /// </summary>
    public abstract class StoppableInstance : StoppableInstanceBase
    {
        #region FIELDS

        private int _Level;
        private int _Id;

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Registers at construction, before the derived constructor body runs. Level is the sum of
        /// the two enum values. The Id from the shared sequence keeps the (Level, Id) key unique.
        /// </summary>
        internal StoppableInstance(StoppableInstanceLevel level, 
            UserStopLevel userLevel=UserStopLevel.First)
        {
            // Level is part of the registry key, so Remove only finds the entry if Level stays as
            // it was at Add.
            _Level = Convert.ToInt32(level) + Convert.ToInt32(userLevel);
            _Id = StoppableInstances.Instance.GetId;

            StoppableInstances.Instance.Add(this);
        }

        #endregion

        #region PROPERTIES

        public override int Level
        {
            get { return _Level; }
        }

        public override int Id
        {
            get { return _Id; }
        }

        #endregion
    }

    /// <summary>
    /// This class needs to be inherited by a class that must be stopped using the
    /// main vsnframework
    /// </summary>
    public abstract class StoppableInstanceBase
    {
        #region PROPERTIES

        public abstract int Level { get; }
        public abstract int Id { get; }

        public abstract string  InstanceName { get; }

        #endregion

        #region ABSTRACT METHODS

        /// <summary>
        /// function gets called when the CYNOTOR framework stop is being done.
        /// It should only start it's stop procedure.  It is possible that the
        /// class is not able to stop entirely but should do what it can.
        /// Any enqueued messages should be flushed, any incoming messages should
        /// be ignored.
        /// 
        /// The StopStatus and IsStopped property must allow the CYNOTOR framework to check
        /// that the class has indeed stopped
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// this function is called when it is time to cancel the class and destroy it.
        /// </summary>
        public abstract void Cancel();

        /// <summary>
        /// Returns true when the class is stopped
        /// </summary>
        public abstract bool IsStopped { get; }

        /// <summary>
        /// returns a string with status info of the stop procedure.
        /// It should tell us about how the stop is progressing, such as
        /// the amount of messages that are still being processed.
        /// </summary>
        public abstract string StopStatus { get; }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// removes the instance from the stop registration and cancels it.
        /// After this there will be no more calls to this interface
        /// </summary>
        public void CancelAndDestroy()
        {
            // Removing before Cancel keeps the final sweep in AllDone from cancelling this
            // instance a second time.
            StoppableInstances.Instance.Remove(this);
            Cancel();
        }

        #endregion
    }
}
