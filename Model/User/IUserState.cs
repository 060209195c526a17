/*
 * Declares the events a user state handles; each returns an optional action to run and the state
 * to switch to next.
 */
using System;

namespace Model.User {
    public interface IUserState
    {
        Tuple<Action, IUserState> doLogin();
        Tuple<Action, IUserState> didRegister();
        Tuple<Action, IUserState> couldNotLogin();
        Tuple<Action, IUserState> successfullLogin();
        Tuple<Action, IUserState> didLogout();
        Tuple<Action, IUserState> couldNotGetAppInfo();
        Tuple<Action, IUserState> gotAppInfo();
        bool Equals(IUserState right);
    }
}
