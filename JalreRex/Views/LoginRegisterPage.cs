/*
 * Tabbed container holding the login and register pages. Its constructor publishes itself as the
 * static Instance so the login tab can switch to registration.
 */
using Xamarin.Forms;

namespace JalreRex.Views
{
    public class LoginRegisterPage : TabbedPage
    {
        public static LoginRegisterPage Instance { get; set; }
        public LoginRegisterPage()
        {
            Instance = this;
            Children.Add(new LoginPage());
            Children.Add(new RegisterPage());
        }

        public void FocusRegister()
        {
            // Every RegisterPage child is checked; with one such tab, that tab becomes current.
            foreach (Page page in Children)
            {
                if (page is RegisterPage)
                {
                    CurrentPage = page;
                }
            }
        }
    }
}
