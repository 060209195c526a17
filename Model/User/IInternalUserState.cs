/*
 * Lets each user state reach the shared state instances and ask for a login or for app info.
 */
namespace Model.User
{
    public interface IInternalUserState
    {
        IUserState unknownUserState { get; }
        IUserState waitingForUserLogin { get; }
        IUserState awaitingForAppInfo { get; }
        IUserState identified { get; }

        void login();
        void getAppInfo();
    }
}
