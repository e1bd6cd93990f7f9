/*
 * Decides when to search for work and when to wait, with every event fed through RunStateMachine.
 * Each call first records the Start, Cancel and pause flags whatever the state. The current state
 * then picks the next state and which IStatemachineFetchWork callback to fire: fetch crashed
 * steps, start or cancel a search, start a short or long timer, or stop the timer. StepFound and
 * StepEnded move a StepLimiter count, and its MaxStepsHit decides whether a new search starts or
 * the machine waits. Init must come first; until InitComplete arrives, Start, Cancel and pause
 * only change the flags, which InitComplete then reads.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal class StateMachineFetchWork
    {
        /// <summary>
        /// The StepSetId and ConcerningStep arguments of RunStateMachine only matter for StepFound,
        /// StepEnded and the two DelayedCancel events, which change the step count.
        /// </summary>
        public enum Events
        {
            Init = 0,
            InitComplete,

            Start,
            NoStepsFound,
            StepFound,
            StepEnded,
            TimerEnded,

            Pause_On,
            Pause_Off,
            Cancel,

            DelayedCancelStart,
            DelayedCancelEnd
        };

        /// <summary>
        /// Idle waits for Init. Initializing has asked for crashed steps and waits for
        /// InitComplete. Reset is stopped and waits for Start. IdleWithTimer has a timer running.
        /// Searching has a search outstanding. ExecutingOnly is at the step limit with no search.
        /// PausedAndSearching is paused while a search is still out. Paused waits for Start or
        /// Pause_Off.
        /// </summary>
        private enum States
        {
            Idle =0,
            Initializing,
            Reset,
            IdleWithTimer,
            Searching,
            ExecutingOnly,
            PausedAndSearching,
            Paused
        };

        private IStatemachineFetchWork _Itf;
        private States _MyState;
        /// <summary>
        /// Set by Start and never cleared in this class. Together with _IsCancelled it is read only
        /// at InitComplete, to choose between Reset and Searching.
        /// </summary>
        private bool _IsStarted;
        /// <summary>
        /// Set by Cancel and cleared by Start; its only reader is InitComplete.
        /// </summary>
        private bool _IsCancelled;
        /// <summary>
        /// Counts running steps against the limits. Its ActiveSteps and MaxStepsHit drive the timer
        /// and search choices below.
        /// </summary>
        private StepLimiter _StepLimiter;
        /// <summary>
        /// Kept up to date by Pause_On and Pause_Off in every state, and cleared by Start. At
        /// InitComplete it takes priority over both cancel and start.
        /// </summary>
        public bool IsPaused { get; private set; }

        public StateMachineFetchWork(IStatemachineFetchWork interfaceSm, int maxConcurrentSteps, int maxStepsInProgress, uint instanceCount)
        {
            _Itf = interfaceSm;
            _MyState = States.Idle;
            _IsStarted = false;
            _IsCancelled = false;
            IsPaused = false;
            _StepLimiter = new StepLimiter(maxConcurrentSteps, maxStepsInProgress, instanceCount);
        }

        /// <summary>
        /// These pass straight through to the StepLimiter, so limits can change at run time. The
        /// state machine only sees a new limit at the next event that checks MaxStepsHit.
        /// </summary>
        public uint InstanceCount { get { return _StepLimiter.InstanceCount ; } set { _StepLimiter.InstanceCount = value; } }
        public int MaxStepsInProgress { get { return _StepLimiter.MaxStepsInProgress; } set { _StepLimiter.MaxStepsInProgress = value; } }
        public int MaxConcurrentSteps { get { return _StepLimiter.MaxConcurrentSteps; } set { _StepLimiter.MaxConcurrentSteps = value; } }
        public int StepsInProgress { get { return _StepLimiter.ActiveSteps; } }

        /// <summary>
        /// Answered entirely by the StepLimiter; the state transitions never call it.
        /// </summary>
        public bool StepAllowedToRun(ushort stepSetId, long stepHash)
        {
            return _StepLimiter.StepAllowedToRun(stepSetId, stepHash);
        }

        public void RunStateMachine(Events eventToProcess, ushort StepSetId = 0, long ConcerningStep = 0)
        {
            Cynotor.Ng.LogTrace.CLogTrace.Instance.FwTrace(Cynotor.Ng.LogTrace.Activity.StepControlGetWork, "Event:[{0}] received in state:{1}", eventToProcess, _MyState);

            // Flags are updated before the state switch so that events a state ignores are still
            // remembered, such as Start or Pause_On while Initializing.
            switch (eventToProcess)
            { 
            case Events.Cancel:
                _IsCancelled = true;
                break;
            case Events.Start:
                _IsCancelled = false;
                _IsStarted = true;
                IsPaused = false;
                break;
            case Events.Pause_On:
                IsPaused = true;
                break;
            case Events.Pause_Off:
                IsPaused = false;
                break;
            }

            switch (_MyState)
            {
            case States.Idle:
                switch (eventToProcess)
                {
                case Events.Start:
                case Events.Pause_On:
                case Events.Pause_Off:
                case Events.Cancel:
                    break; // Do nothing - wait for Init
                // After FetchCrashedSteps, only InitComplete moves Initializing on.
                case Events.Init:
                    _MyState = States.Initializing;
                    _Itf.IStatemachineFetchWork_FetchCrashedSteps();
                    break;
                // Steps are counted in every state, so steps reported before Init are already in
                // the count.
                case Events.StepFound:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                case Events.StepEnded:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                // InitComplete, NoStepsFound, TimerEnded and both DelayedCancel events are
                // unexpected here. They are only mailed and cause no transition.
                default:
                    cynotor.ng.guard.SendMailToProgrammer("Unexpected event {0} in state {1}", eventToProcess, _MyState);
                    break;
                }
                break;

            case States.Initializing:
                switch (eventToProcess)
                {
                case Events.Init:
                case Events.Start:
                case Events.Pause_On:
                case Events.Pause_Off:
                case Events.Cancel:
                    break; // Do nothing - wait for InitComplete
                case Events.InitComplete:
                    // Pause wins over cancel and start. For example, Init, Start, Pause_On,
                    // InitComplete ends in Paused. Init, Cancel, InitComplete, or Init then
                    // InitComplete with no Start, ends in Reset. Init, Start, InitComplete starts
                    // the first search.
                    if (IsPaused)
                    {
                        _MyState = States.Paused;
                    }
                    else if (_IsCancelled || !_IsStarted)
                    {
                        _MyState = States.Reset;
                    }
                    else
                    {
                        _MyState = States.Searching;
                        _Itf.IStatemachineFetchWork_StartSearch();
                    }
                    break;
                case Events.StepFound:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                case Events.StepEnded:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                default:
                    cynotor.ng.guard.SendMailToProgrammer("Unexpected event {0} in state {1}", eventToProcess, _MyState);
                    break;
                }
                break;

            case States.Reset:
                switch (eventToProcess)
                {
                case Events.Init:
                case Events.Pause_Off:
                case Events.Cancel:
                    break; // Do nothing
                // Reset moves on only for Start or Pause_On; Pause_Off changes nothing here.
                case Events.Start:
                    _MyState = States.Searching;
                    _Itf.IStatemachineFetchWork_StartSearch();
                    break;
                case Events.Pause_On:
                    _MyState = States.Paused;
                    break;
                case Events.StepFound:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                case Events.StepEnded:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                // A delayed cancel frees a limiter slot while it lasts and takes the slot back
                // when it ends, hence the reversed calls. The same pairing appears in every state
                // from here on.
                case Events.DelayedCancelStart:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                case Events.DelayedCancelEnd:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                default:
                    cynotor.ng.guard.SendMailToProgrammer("Unexpected event {0} in state {1}", eventToProcess, _MyState);
                    break;
                }
                break;

            case States.IdleWithTimer:
                switch (eventToProcess)
                {
                case Events.Init:
                case Events.Start:
                case Events.Pause_Off:
                    break; // Do nothing
                // The timer is stopped before entering Reset, so no TimerEnded reaches Reset,
                // which would only mail it as unexpected.
                case Events.Cancel:
                    _Itf.IStatemachineFetchWork_StopTimer();
                    _MyState = States.Reset;
                    break;
                // At the limit the short timer restarts and the state stays IdleWithTimer, so the
                // limit is polled instead of a search being started.
                case Events.TimerEnded:
                    if (_StepLimiter.MaxStepsHit)
                    {
                        _Itf.IStatemachineFetchWork_StartTimer_short();
                    }
                    else
                    {
                        _MyState = States.Searching;
                        _Itf.IStatemachineFetchWork_StartSearch();
                    }
                    break;
                case Events.StepFound:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                case Events.StepEnded:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                case Events.Pause_On:
                    _MyState = States.Paused;
                    _Itf.IStatemachineFetchWork_StopTimer();
                    break;
                case Events.DelayedCancelStart:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                case Events.DelayedCancelEnd:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                default:
                    cynotor.ng.guard.SendMailToProgrammer("Unexpected event {0} in state {1}", eventToProcess, _MyState);
                    break;
                }
                break;

            case States.Searching:
                switch (eventToProcess)
                {
                case Events.Init:
                case Events.Start:
                case Events.Pause_Off:
                    break; // Do nothing
                // Retries soon while steps are still running: ActiveSteps 2 gives the short timer,
                // ActiveSteps 0 the long one.
                case Events.NoStepsFound:
                    _MyState = States.IdleWithTimer;
                    if (_StepLimiter.ActiveSteps > 0)
                    {
                        _Itf.IStatemachineFetchWork_StartTimer_short();
                    }
                    else
                    {
                        _Itf.IStatemachineFetchWork_StartTimer_long();
                    }
                    break;
                // Each found step triggers the next search right away until the limit is reached;
                // ExecutingOnly then waits without searching.
                case Events.StepFound:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    if (_StepLimiter.MaxStepsHit)
                    {
                        _MyState = States.ExecutingOnly;
                    }
                    else
                    {
                        _Itf.IStatemachineFetchWork_StartSearch();
                    }
                    break;
                case Events.StepEnded:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                // A search is outstanding in this state, so it is cancelled on the way to Reset.
                case Events.Cancel:
                    _MyState = States.Reset;
                    _Itf.IStatemachineFetchWork_CancelSearch();
                    break;
                // The search keeps running; its result is handled in PausedAndSearching.
                case Events.Pause_On:
                    _MyState = States.PausedAndSearching;
                    break;
                case Events.DelayedCancelStart:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                case Events.DelayedCancelEnd:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                default:
                    cynotor.ng.guard.SendMailToProgrammer("Unexpected event {0} in state {1}", eventToProcess, _MyState);
                    break;
                }
                break;

            case States.ExecutingOnly:
                switch (eventToProcess)
                {
                case Events.Init:
                case Events.Start:
                case Events.Pause_Off:
                    break; // Do nothing
                case Events.StepFound:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                // As soon as a finished step brings the count below the limit, searching resumes.
                case Events.StepEnded:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    if (!_StepLimiter.MaxStepsHit)
                    {
                        _MyState = States.Searching;
                        _Itf.IStatemachineFetchWork_StartSearch();
                    }
                    break;
                // No search is outstanding in ExecutingOnly, so Cancel only changes the state.
                case Events.Cancel:
                    _MyState = States.Reset;
                    break;
                case Events.Pause_On:
                    _MyState = States.Paused;
                    break;
                case Events.DelayedCancelStart:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                case Events.DelayedCancelEnd:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                default:
                    cynotor.ng.guard.SendMailToProgrammer("Unexpected event {0} in state {1}", eventToProcess, _MyState);
                    break;
                }
                break;

            case States.PausedAndSearching:
                switch (eventToProcess)
                {
                case Events.Init:
                case Events.Pause_On:
                    break; // Do nothing
                // NoStepsFound ends the wait in Paused; StepFound below only counts the step and
                // keeps this state.
                case Events.NoStepsFound:
                    _MyState = States.Paused;
                    break;
                case Events.StepFound:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                case Events.StepEnded:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                case Events.Cancel:
                    _MyState = States.Reset;
                    _Itf.IStatemachineFetchWork_CancelSearch();
                    break;
                case Events.Start:
                case Events.Pause_Off:
                    // At the limit the state becomes ExecutingOnly, so the next StepEnded below
                    // the limit starts a new search.
                    if (!_StepLimiter.MaxStepsHit)
                    {
                        _MyState = States.Searching;
                        _Itf.IStatemachineFetchWork_StartSearch();
                    }
                    else
                    {
                        _MyState = States.ExecutingOnly;
                    }
                    break;
                case Events.DelayedCancelStart:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                case Events.DelayedCancelEnd:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                default:
                    cynotor.ng.guard.SendMailToProgrammer("Unexpected event {0} in state {1}", eventToProcess, _MyState);
                    break;
                }
                break;
            
            case States.Paused:
                switch (eventToProcess)
                {
                case Events.Init:
                case Events.Pause_On:
                    break; // Do nothing
                case Events.NoStepsFound:
                    _MyState = States.Paused;
                    break;
                case Events.StepFound:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                case Events.StepEnded:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                case Events.Cancel:
                    _MyState = States.Reset;
                    break;
                // At the limit this waits on the short timer in IdleWithTimer, whereas
                // PausedAndSearching goes to ExecutingOnly.
                case Events.Start:
                case Events.Pause_Off:
                    if (_StepLimiter.MaxStepsHit)
                    {
                        _MyState = States.IdleWithTimer;
                        _Itf.IStatemachineFetchWork_StartTimer_short();
                    }
                    else
                    {
                        _MyState = States.Searching;
                        _Itf.IStatemachineFetchWork_StartSearch();
                    }
                    break;
                case Events.DelayedCancelStart:
                    _StepLimiter.StepEnded(StepSetId, ConcerningStep);
                    break;
                case Events.DelayedCancelEnd:
                    _StepLimiter.StepStarted(StepSetId, ConcerningStep);
                    break;
                default:
                    cynotor.ng.guard.SendMailToProgrammer("Unexpected event {0} in state {1}", eventToProcess, _MyState);
                    break;
                }
                break;
            }
        }
    }
}
