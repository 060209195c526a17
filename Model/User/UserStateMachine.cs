/*
 * Tracks a user's sign-in progress as a state machine with four states: unknown, waiting for
 * login, awaiting app info and identified. Each event method on UserStateMachine asks the current
 * state object for a pair of an optional action and the next state, switches to that state if it
 * differs, then runs the action. The actions only forward to login or getAppInfo on the weakly
 * held callBackDelegate, so the outcome of those requests reaches the machine only when something
 * calls the matching event method, such as successfullLogin or gotAppInfo. Events a state does not
 * handle are logged and leave the state unchanged.
 */
using System;

namespace Model.User
{

    // View/Core Interface
    public interface UserStateMachineDelegate
    {
        /// <summary>
        /// Invoked by the machine when a login should start; the machine has already moved to
        /// WaitingForUserLogin when this runs.
        /// </summary>
        void login();
        /// <summary>
        /// Invoked when app info should be fetched, after the machine has already moved to
        /// AwaitingForAppInfo.
        /// </summary>
        void getAppInfo();
    }

    public class UserStateMachine : IInternalUserState
    {
        /// <summary>
        /// Default handling for every event: log it and return a null action with this same state,
        /// so subclasses override only the events that cause a transition.
        /// </summary>
        internal class BaseState : IUserState
        {
            /// <summary>
            /// Gives states access to the shared state instances and to the login and getAppInfo
            /// actions; states never assign currentState themselves.
            /// </summary>
            protected IInternalUserState stateMachineManager;

            public BaseState(IInternalUserState stateMachine)
            {
                stateMachineManager = stateMachine;
            }

            public virtual Tuple<Action, IUserState> doLogin()
            {
                Taldero.Diagnostic.Debug($"Event doLogin was ignored by UserStateMachine.{this}");
                return new Tuple<Action, IUserState>(null, this);
            }
            public virtual Tuple<Action, IUserState> didRegister()
            {
                Taldero.Diagnostic.Debug($"Event didRegister was ignored by UserStateMachine.{this}");
                return new Tuple<Action, IUserState>(null, this);
            }
            public virtual Tuple<Action, IUserState> couldNotLogin()
            {
                Taldero.Diagnostic.Debug($"Event couldNotLogin was ignored by UserStateMachine.{this}");
                return new Tuple<Action, IUserState>(null, this);
            }
            public virtual Tuple<Action, IUserState> successfullLogin()
            {
                Taldero.Diagnostic.Debug($"Event successfullLogin was ignored by UserStateMachine.{this}");
                return new Tuple<Action, IUserState>(null, this);
            }
            public virtual Tuple<Action, IUserState> couldNotGetAppInfo()
            {
                Taldero.Diagnostic.Debug($"Event couldNotGetAppInfo was ignored by UserStateMachine.{this}");
                return new Tuple<Action, IUserState>(null, this);
            }
            public virtual Tuple<Action, IUserState> gotAppInfo()
            {
                Taldero.Diagnostic.Debug($"Event gotAppInfo was ignored by UserStateMachine.{this}");
                return new Tuple<Action, IUserState>(null, this);
            }
            public virtual Tuple<Action, IUserState> didLogout()
            {
                Taldero.Diagnostic.Debug($"Event didLogout was ignored by UserStateMachine.{this}");
                return new Tuple<Action, IUserState>(null, this);
            }
            /// <summary>
            /// Reference comparison: BaseState does not overload ==, and each state exists once per
            /// machine, so two values match only when they are the same instance. An argument that
            /// is not a BaseState becomes null through as and compares false.
            /// </summary>
            public virtual bool Equals(IUserState right)
            {
                return this == right as BaseState;
            }
            public override string ToString()
            {
                return $"BaseState";
            }
        }

        /// <summary>
        /// Start and reset state. doLogin asks for a login and waits for its result; didRegister
        /// skips the login wait and goes straight to fetching app info.
        /// </summary>
        internal class UnknownUserState : BaseState
        {
            public UnknownUserState(IInternalUserState stateMachine) : base(stateMachine) { }

            public override Tuple<Action, IUserState> doLogin()
            {
                return new Tuple<Action, IUserState>(stateMachineManager.login, stateMachineManager.waitingForUserLogin);
            }

            public override Tuple<Action, IUserState> didRegister()
            {
                return new Tuple<Action, IUserState>(stateMachineManager.getAppInfo, stateMachineManager.awaitingForAppInfo);
            }
            public override string ToString()
            {
                return $"UnknownUserState";
            }
        }

        /// <summary>
        /// Only a login outcome is handled here: a failure returns to UnknownUserState with no
        /// action, a success starts the app info request.
        /// </summary>
        internal class WaitingForUserLogin : BaseState
        {
            public WaitingForUserLogin(IInternalUserState stateMachine) : base(stateMachine) { }

            public override Tuple<Action, IUserState> couldNotLogin()
            {
                return new Tuple<Action, IUserState>(null, stateMachineManager.unknownUserState);
            }

            public override Tuple<Action, IUserState> successfullLogin()
            {
                return new Tuple<Action, IUserState>(stateMachineManager.getAppInfo, stateMachineManager.awaitingForAppInfo);
            }
            public override string ToString()
            {
                return $"WaitingForUserLogin";
            }
        }

        internal class AwaitingForAppInfo : BaseState
        {
            public AwaitingForAppInfo(IInternalUserState stateMachine) : base(stateMachine) { }

            public override Tuple<Action, IUserState> couldNotGetAppInfo()
            {
                return new Tuple<Action, IUserState>(null, stateMachineManager.unknownUserState);
            }

            /// <summary>
            /// couldNotLogin is handled here as well and resets to UnknownUserState, just like
            /// couldNotGetAppInfo.
            /// </summary>
            public override Tuple<Action, IUserState> couldNotLogin()
            {
                return new Tuple<Action, IUserState>(null, stateMachineManager.unknownUserState);
            }
            /// <summary>
            /// No action follows; Identified is kept until didLogout.
            /// </summary>
            public override Tuple<Action, IUserState> gotAppInfo()
            {
                return new Tuple<Action, IUserState>(null, stateMachineManager.identified);
            }
            public override string ToString()
            {
                return $"AwaitingForAppInfo";
            }
        }

        /// <summary>
        /// Only didLogout leaves this state; doLogin or didRegister here are logged and ignored, so
        /// a new login needs a logout first.
        /// </summary>
        internal class Identified : BaseState
        {
            public Identified(IInternalUserState stateMachine) : base(stateMachine) { }

            public override Tuple<Action, IUserState> didLogout()
            {
                return new Tuple<Action, IUserState>(null, stateMachineManager.unknownUserState);
            }

            public override string ToString()
            {
                return $"Identified";
            }
        }

        /// <summary>
        /// Always one of the four instances below; starts as _unknownUserState.
        /// </summary>
        private IUserState currentState;

        /// <summary>
        /// Created once in the constructor and returned by the explicit IInternalUserState
        /// properties, so transitions hand back these same objects and the reference check in
        /// BaseState.Equals works.
        /// </summary>
        private IUserState _unknownUserState;
        private IUserState _waitingForUserLogin;
        private IUserState _awaitingForAppInfo;
        private IUserState _identified;
        /// <summary>
        /// Explicit implementation keeps these properties off the public surface of
        /// UserStateMachine; only code holding it as IInternalUserState, such as the states,
        /// reaches them.
        /// </summary>
        IUserState IInternalUserState.unknownUserState { get { return _unknownUserState; } }
        IUserState IInternalUserState.waitingForUserLogin { get { return _waitingForUserLogin; } }
        IUserState IInternalUserState.awaitingForAppInfo { get { return _awaitingForAppInfo; } }
        IUserState IInternalUserState.identified { get { return _identified; } }

        public UserStateMachine()
        {
            // The states only store this reference and make no calls during construction, so
            // passing this before currentState is set runs no transition.
            _unknownUserState = new UnknownUserState(this);
            _waitingForUserLogin = new WaitingForUserLogin(this);
            _awaitingForAppInfo = new AwaitingForAppInfo(this);
            _identified = new Identified(this);

            currentState = _unknownUserState;
        }

        /// <summary>
        /// Held weakly so the machine does not keep the delegate object alive; once it is collected
        /// the getter returns null.
        /// </summary>
        System.WeakReference<UserStateMachineDelegate> _delegate;
        public UserStateMachineDelegate callBackDelegate
        {
            get
            {
                UserStateMachineDelegate output;
                // Null when no delegate was ever set, when null was set, or when the target has
                // been collected.
                if (_delegate != null && _delegate.TryGetTarget(out output))
                {
                    return output;
                }
                return null;
            }
            set
            {
                _delegate = new System.WeakReference<UserStateMachineDelegate>(value);
            }
        }

        /// <summary>
        /// Same pattern as every event method: the state is switched before the action runs, so if
        /// the action reports its result synchronously the new state handles that event. Example:
        /// in UnknownUserState, didRegister sets AwaitingForAppInfo, then calls getAppInfo; a
        /// gotAppInfo raised inside that call moves on to Identified.
        /// </summary>
        public void didRegister()
        {
            var ret = currentState.didRegister();
            // Only logs and assigns when the state actually changes; ignored events return the
            // same instance.
            if (!currentState.Equals(ret.Item2))
            {
                Taldero.Diagnostic.Debug($"didRegister: Moving from {currentState} to {ret.Item2}");
                currentState = ret.Item2;
            }
            // Null for ignored events and for transitions without an action.
            ret.Item1?.Invoke();
        }

        /// <summary>
        /// From UnknownUserState it moves to WaitingForUserLogin, then asks the delegate to log in;
        /// in any other state only a log line results.
        /// </summary>
        public void doLogin()
        {
            var ret = currentState.doLogin();
            if (!currentState.Equals(ret.Item2))
            {
                Taldero.Diagnostic.Debug($"UserStateMachine.doLogin: Moving from {currentState} to {ret.Item2}");
                currentState = ret.Item2;
            }
            ret.Item1?.Invoke();
        }

        /// <summary>
        /// Only Identified reacts, returning to UnknownUserState.
        /// </summary>
        public void didLogout()
        {
            var ret = currentState.didLogout();
            if (!currentState.Equals(ret.Item2))
            {
                Taldero.Diagnostic.Debug($"UserStateMachine.didLogout: Moving from from {currentState} to {ret.Item2}");
                currentState = ret.Item2;
            }
            ret.Item1?.Invoke();
        }

        /// <summary>
        /// Resets to UnknownUserState from WaitingForUserLogin or AwaitingForAppInfo; ignored
        /// elsewhere.
        /// </summary>
        public void couldNotLogin()
        {
            var ret = currentState.couldNotLogin();
            if (!currentState.Equals(ret.Item2))
            {
                Taldero.Diagnostic.Debug($"UserStateMachine.couldNotLogin: Moving from from {currentState} to {ret.Item2}");
                currentState = ret.Item2;
            }
            ret.Item1?.Invoke();
        }

        /// <summary>
        /// From WaitingForUserLogin it moves to AwaitingForAppInfo and requests app info.
        /// </summary>
        public void successfullLogin()
        {
            var ret = currentState.successfullLogin();
            if (!currentState.Equals(ret.Item2))
            {
                Taldero.Diagnostic.Debug($"UserStateMachine.successfulLogin: Moving from from {currentState} to {ret.Item2}");
                currentState = ret.Item2;
            }
            ret.Item1?.Invoke();
        }

        /// <summary>
        /// From AwaitingForAppInfo back to UnknownUserState.
        /// </summary>
        public void couldNotGetAppInfo()
        {
            var ret = currentState.couldNotGetAppInfo();
            if (!currentState.Equals(ret.Item2))
            {
                Taldero.Diagnostic.Debug($"UserStateMachine.couldNotGetAppInfo: Moving from from {currentState} to {ret.Item2}");
                currentState = ret.Item2;
            }
            ret.Item1?.Invoke();
        }

        /// <summary>
        /// From AwaitingForAppInfo to Identified, with no action.
        /// </summary>
        public void gotAppInfo()
        {
            var ret = currentState.gotAppInfo();
            if (!currentState.Equals(ret.Item2))
            {
                Taldero.Diagnostic.Debug($"UserStateMachine.gotAppInfo: Moving from from {currentState} to {ret.Item2}");
                currentState = ret.Item2;
            }
            ret.Item1?.Invoke();
        }


        /// <summary>
        /// Action target used by the states. With no live delegate the call does nothing, yet the
        /// transition has already happened, so the machine stays in the new state until another
        /// event method is called.
        /// </summary>
        void IInternalUserState.login()
        {
            callBackDelegate?.login();
        }

        /// <summary>
        /// Same forwarding as login; nothing is fetched if the delegate is gone.
        /// </summary>
        void IInternalUserState.getAppInfo()
        {
            callBackDelegate?.getAppInfo();
        }
    }

}
