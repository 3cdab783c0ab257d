/*
 * Starts two in-process stub servers, one with four accounts and one with none, and points the
 * page's startup arguments at the first. The tests then drive the authentication and profile
 * proxies directly, and drive the page through its text boxes and buttons. Every proxy sends
 * through the single static cookie jar of SoapHttpClientProtocol, so a successful Login makes
 * later calls to the site act as that user. Server state lives for the whole test run, so each
 * test signs in with its own account to keep profiles apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Browser.Net;
using agLayoutDemo;
using agLayoutDemo.Controls;
using AppServices;
using Xunit;

namespace SilverlightProviderDemo.Tests
{
    // One class, so that its tests run one at a time: all proxies share the browser's cookie jar.
    public class JobTests
    {
        /// <summary>
        /// HttpListener prefixes must end in '/', and the service names are appended directly after
        /// it.
        /// </summary>
        const string Site = "http://localhost:55071/";
        // a second site, where nobody is signed in
        const string OtherSite = "http://localhost:55072/";

        /// <summary>
        /// Runs once for the class, so both servers and their stored profiles last for the whole
        /// run and are shared by all tests.
        /// </summary>
        static JobTests()
        {
            new Server(new[] { Site, "ann:annpw", "bob:bobpw", "cy:cypw", "dan:danpw" });
            // With no accounts, this server has no entry for any .ASPXAUTH cookie the jar sends,
            // so every call here is treated as signed out.
            new Server(new[] { OtherSite });
            // The page loaded by SignIn takes its service addresses from these keys, as the test
            // that swaps authUrl shows.
            WebApplication.Current.StartupArguments["authUrl"] = Site + "Authentication_JSON_AppService.axd";
            WebApplication.Current.StartupArguments["profileUrl"] = Site + "Profile_JSON_AppService.axd";
        }

        static AuthenticationProxy Auth()
        {
            return new AuthenticationProxy { Url = Site + "Authentication_JSON_AppService.axd" };
        }

        static ProfileService Profile(string site)
        {
            return new ProfileService { Url = site + "Profile_JSON_AppService.axd" };
        }

        /// <summary>
        /// Loads a fresh page each time, so it reads the current startup arguments and shows only
        /// what the server returns, not what an earlier page held.
        /// </summary>
        static Page SignIn(string user, string password)
        {
            Page page = WebApplication.Current.LoadPage(Path.Combine(AppContext.BaseDirectory, "Page.xaml"));
            page.FindName("usernameTextBox").Text = user;
            page.FindName("passwordTextBox").Text = password;
            Click(page, "loginButton");
            return page;
        }

        /// <summary>
        /// RunCallbacks waits for every queued call and runs its callback; without it, assertions
        /// would race the background request.
        /// </summary>
        static void Click(Page page, string button)
        {
            ((Button)page.FindName(button)).PerformClick();
            SoapHttpClientProtocol.RunCallbacks();
        }

        [Fact]
        public void LoginAcceptsOnlyAnAccountsPair()
        {
            // The first two fail because the password belongs to another account and because the
            // empty name matches no account; the third also leaves ann's cookie in the jar.
            Assert.False(Auth().Login("ann", "bobpw", false));
            Assert.False(Auth().Login("", "", false));
            Assert.True(Auth().Login("ann", "annpw", false));
        }

        [Fact]
        public void SavedProfileComesBackSyncAndAsync()
        {
            Assert.True(Auth().Login("ann", "annpw", false));
            ProfileService profile = Profile(Site);
            // The server answers with the number of properties it stored, here one.
            Assert.Equal(1, profile.SetPropertiesForCurrentUser(new Dictionary<string, object> { { "City", "Oslo" } }));
            Dictionary<string, object> got = profile.GetPropertiesForCurrentUser(new[] { "City", "Street" });
            Assert.Equal("Oslo", got["City"].ToString());
            // A property never set comes back as "", not missing.
            Assert.Equal("", got["Street"].ToString());

            // With a null callback nothing is queued for RunCallbacks; EndSet waits on the task
            // itself and returns 2 for the two properties.
            IAsyncResult saving = profile.BeginSetPropertiesForCurrentUser(new Dictionary<string, object> { { "City", "Bergen" }, { "Street", "Kaien 1" } }, null, null);
            Assert.Equal(2, profile.EndSetPropertiesForCurrentUser(saving));
            got = profile.EndGetPropertiesForCurrentUser(profile.BeginGetPropertiesForCurrentUser(new[] { "City", "Street" }, null, null));
            Assert.Equal("Bergen", got["City"].ToString());
            Assert.Equal("Kaien 1", got["Street"].ToString());
        }

        [Fact]
        public void SignedOutProfileIsEmptyAndCannotBeSaved()
        {
            ProfileService profile = Profile(OtherSite);
            Dictionary<string, object> values = new Dictionary<string, object> { { "City", "Oslo" } };
            // With no signed-in user the server returns an empty dictionary, not keys with "".
            Assert.Empty(profile.GetPropertiesForCurrentUser(new[] { "City" }));
            // The server answers 401, and EnsureSuccessStatusCode turns that into
            // HttpRequestException; on the async path EndInvoke rethrows it unwrapped through
            // GetAwaiter().GetResult().
            Assert.Throws<HttpRequestException>(() => profile.SetPropertiesForCurrentUser(values));
            Assert.Throws<HttpRequestException>(() => profile.EndSetPropertiesForCurrentUser(profile.BeginSetPropertiesForCurrentUser(values, null, null)));
        }

        [Fact]
        public void SignInShowsTheStoredProfile()
        {
            Assert.Equal("Unable to login.", SignIn("bob", "wrong").FindName("statusLabel").Text);
            Page page = SignIn("", "");
            Assert.Equal("Unable to login.", page.FindName("statusLabel").Text);
            Assert.Equal(Visibility.Collapsed, page.FindName("profilePanel").Visibility);
            // no server answers there: the page shows the error
            WebApplication.Current.StartupArguments["authUrl"] = "http://localhost:55073/";
            try
            {
                // Nothing listens on that port, so the connection fails and the page's status
                // label shows the exception's type name.
                Assert.Contains("HttpRequestException", SignIn("bob", "bobpw").FindName("statusLabel").Text);
            }
            finally
            {
                // Restored in finally so later pages in this and other tests reach the real site.
                WebApplication.Current.StartupArguments["authUrl"] = Site + "Authentication_JSON_AppService.axd";
            }

            Assert.True(Auth().Login("bob", "bobpw", false));
            // Stored directly before the page signs in; "0150" keeps its leading zero because the
            // server stores the JSON value as sent.
            Profile(Site).SetPropertiesForCurrentUser(new Dictionary<string, object> { { "FullName", "Bob Berg" }, { "Zipcode", "0150" } });
            page = SignIn("bob", "bobpw");
            Assert.Equal("Welcome, Bob Berg", page.FindName("welcomeLabel").Text);
            Assert.Equal("0150", page.FindName("zipcodeTextBox").Text);
            // City was never stored, so the page shows the server's "" for it.
            Assert.Equal("", page.FindName("cityTextBox").Text);
            Assert.Equal(Visibility.Visible, page.FindName("profilePanel").Visibility);
            Assert.Equal(Visibility.Collapsed, page.FindName("loginPanel").Visibility);
        }

        [Fact]
        public void SaveStoresTheTypedFields()
        {
            Page page = SignIn("cy", "cypw");
            page.FindName("fullnameTextBox").Text = "Cy Dahl";
            page.FindName("stateTextBox").Text = "Vestland";
            Click(page, "saveButton");
            Assert.Equal("Your profile has been updated.", page.FindName("statusLabel").Text);

            // A second page shows "Cy Dahl" and "Vestland" only if the save reached the server.
            page = SignIn("cy", "cypw");
            Assert.Equal("Welcome, Cy Dahl", page.FindName("welcomeLabel").Text);
            Assert.Equal("Vestland", page.FindName("stateTextBox").Text);
        }

        [Fact]
        public void LogoutShowsTheSignInPanelAgain()
        {
            Page page = SignIn("dan", "danpw");
            Assert.Equal(Visibility.Collapsed, page.FindName("loginPanel").Visibility);
            page.FindName("cityTextBox").Text = "Moss";
            Click(page, "logoutButton");
            Assert.Equal("", page.FindName("cityTextBox").Text);
            // Logout drops the token on the server; the cookie may still be in the jar, but it
            // maps to no user, so the profile comes back empty.
            Assert.Empty(Profile(Site).GetPropertiesForCurrentUser(new[] { "City" }));
            Assert.Equal("You are not logged in.", page.FindName("welcomeLabel").Text);
            Assert.Equal(Visibility.Visible, page.FindName("loginPanel").Visibility);
            Assert.Equal(Visibility.Collapsed, page.FindName("profilePanel").Visibility);
        }
    }
}
