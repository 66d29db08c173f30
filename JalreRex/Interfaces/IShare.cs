/*
 * Sharing contract covering Facebook and Twitter authorization and email lookup, direct posting of
 * a file with a caption, and intent-based sharing.
 */
using System.Threading.Tasks;

namespace JalreRex.Interfaces
{
    public interface IShare
    {
        bool DoShare(string filepath, string caption);
        void AuthorizeFb();
        void AuthorizeTwitter();
        Task<bool> ShareViaIntent(string filepath, string caption=null, bool isUrl = true);

        bool IsFBAuthorized();
        bool IsTwitterAuthorized();

        string GetUserEmailFB();
        string GetUserEmailTwitter();
    }
}
