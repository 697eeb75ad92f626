/*
 * Callback that hands over the user name and password entered for an SSH login.
 */
namespace IXSALIA.linux
{
    public delegate void SSHAuthCallBack(string username, string password);
}
