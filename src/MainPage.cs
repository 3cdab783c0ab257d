/*
 * Drives a sign-in and profile-editing page. Page_Loaded binds the named controls. A login click
 * calls the authentication proxy synchronously and, on success, asks the profile proxy
 * asynchronously for five properties; the callback fills the text boxes and swaps the panels.
 * Saving sends the five text box values back asynchronously, and logout signs out, clears the
 * fields and shows the login panel again. Both proxies take their addresses from the startup
 * arguments "authUrl" and "profileUrl". Errors from login, logout and the two callbacks are
 * appended to the status label instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using agLayoutDemo;
using agLayoutDemo.Controls;

namespace SilverlightProviderDemo
{
    public class MainPage : Page
    {
        // service proxies
        private ProfileService _profileService;
        /// <summary>
        /// Set by each login attempt and used again by logout, so logout talks to the proxy from
        /// the most recent login.
        /// </summary>
        private AuthenticationProxy _authProxy;

        // currently logged in user account
        string _currentUser = string.Empty;

        // controls
        StackPanel mainPanel;
        Label welcomeLabel;
        Label statusLabel;
        StackPanel loginPanel;
        TextBox usernameTextBox;
        TextBox passwordTextBox;
        StackPanel loginButtonPanel;
        StackPanel profilePanel;
        TextBox fullnameTextBox;
        TextBox streetTextBox;
        TextBox cityTextBox;
        TextBox stateTextBox;
        TextBox zipcodeTextBox;
        StackPanel logoutButtonPanel;

        /// <summary>
        /// This must run before any handler, because every control field stays null until
        /// InitializeComponent looks it up by name.
        /// </summary>
        public void Page_Loaded(object o, EventArgs e)
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Only toggles panel visibility and the welcome text; it does not clear the text boxes.
        /// </summary>
        private void UpdateUI(bool isAuthenticated)
        {
            if (isAuthenticated)
            {
                // _currentUser holds the FullName profile value, not the typed user name, so the
                // greeting shows the full name.
                welcomeLabel.Text = string.Format("Welcome, {0}",_currentUser);
                profilePanel.Visibility = Visibility.Visible;
                loginPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                welcomeLabel.Text = "You are not logged in.";
                profilePanel.Visibility = Visibility.Collapsed;
                loginPanel.Visibility = Visibility.Visible;
            }
        }


        private void OnSaveClick(object sender, EventArgs e)
        {
            // save the entered profile values
            callSaveProfileService();
        }

        private void OnLoginClick(object sender, EventArgs e)
        {
            // use the provided username and password to login
            try
            {
                // Login is synchronous, so this catch sees authentication errors. Errors from
                // loading the profile arrive later, in OnGetPropertiesCompleted.
                callAuthenticationService();
            }
            catch (Exception ex)
            {
                // Appending keeps earlier messages, so repeated failures pile up in the label.
                this.statusLabel.Text += ex.ToString();
            }
        }

        /// <summary>
        /// Signs out on the server and clears the previous user's profile fields.
        /// </summary>
        private void OnLogoutClick(object sender, EventArgs e)
        {
            try
            {
                // Logout runs first; if it throws, the fields and panels stay as they were.
                _authProxy.Logout();
                fullnameTextBox.Text = streetTextBox.Text = cityTextBox.Text = stateTextBox.Text = zipcodeTextBox.Text = "";
                //refresh the UI
                UpdateUI(false);
            }
            catch (Exception ex)
            {
                this.statusLabel.Text += ex.ToString();
            }
        }

        #region profile service methods

        private void callAuthenticationService()
        {
            // create proxy and invoke login method
            _authProxy = new AuthenticationProxy();
            // Replaces the constructor's default address with the one the host page supplies.
            _authProxy.Url = WebApplication.Current.StartupArguments["authUrl"];
            // The server is asked for a non-persistent cookie, so the sign-in is not kept across
            // browser sessions.
            bool IsAuthenticated = _authProxy.Login( this.usernameTextBox.Text, this.passwordTextBox.Text, false);
            // On a rejected login the page stays on the login panel and no profile request is
            // made.
            if (IsAuthenticated)
                callProfileService();
            else
                statusLabel.Text = "Unable to login.";
        }
        
        private void callProfileService()
        {
            // create proxy instance
            _profileService = new ProfileService();
            
            // assign service url
            _profileService.Url = WebApplication.Current.StartupArguments["profileUrl"];
            
            // call web service async and wait for response
            IAsyncResult iar = _profileService.BeginGetPropertiesForCurrentUser(new string[] { "FullName", "Street", "City", "State", "Zipcode" }, new AsyncCallback(OnGetPropertiesCompleted), null);
            // If the call has already completed, the waiting message is skipped. Otherwise a
            // successful callback clears it later.
            if (!iar.IsCompleted)
                statusLabel.Text = "Waiting for response from server";
        }


        private void callSaveProfileService()
        {
            // create proxy instance
            _profileService = new ProfileService();

            // assign service url
            _profileService.Url = WebApplication.Current.StartupArguments["profileUrl"];

            // create key/value pairs to send to the server
            Dictionary<string, object> ProfileValues = new Dictionary<string, object>();
            // These keys match the names requested in callProfileService, so the same five
            // properties make the round trip. A fresh dictionary per save keeps Add from meeting a
            // duplicate key.
            ProfileValues.Add("FullName", this.fullnameTextBox.Text.ToString());
            ProfileValues.Add("Street", this.streetTextBox.Text.ToString());
            ProfileValues.Add("City", this.cityTextBox.Text.ToString());
            ProfileValues.Add("State", this.stateTextBox.Text.ToString());
            ProfileValues.Add("Zipcode", this.zipcodeTextBox.Text.ToString());

            // call web service async and wait for response
            _profileService.BeginSetPropertiesForCurrentUser(ProfileValues, new AsyncCallback(OnSetPropertiesCompleted), null);
        }
        
        /// <summary>
        /// Runs when the asynchronous read finishes. Any exception from ending the call or reading
        /// the values is caught below and shown in the status label.
        /// </summary>
        private void OnGetPropertiesCompleted(IAsyncResult iar)
        {
            try
            {
                // get the response
                Dictionary<string, object> result = _profileService.EndGetPropertiesForCurrentUser(iar);

                // if authenticated, show the profile properties
                if (result != null && result.Count > 0)
                {
                    // A null or empty result leaves the page unchanged on the login panel. Each of
                    // the five keys must be present, or the indexer throws KeyNotFoundException,
                    // and no panel switch happens.
                    _currentUser = result["FullName"].ToString();

                    this.fullnameTextBox.Text = result["FullName"].ToString();
                    this.streetTextBox.Text = result["Street"].ToString();
                    this.cityTextBox.Text = result["City"].ToString();
                    this.stateTextBox.Text = result["State"].ToString();
                    this.zipcodeTextBox.Text = result["Zipcode"].ToString();
                    // Clears the waiting message that callProfileService may have set.
                    this.statusLabel.Text = "";
                    UpdateUI(true);
                }
            }
            catch (Exception e)
            {
                this.statusLabel.Text += e.ToString();
            }
        }

        private void OnSetPropertiesCompleted(IAsyncResult iar)
        {
            try
            {
                // get the response
                _profileService.EndSetPropertiesForCurrentUser(iar);
                // Reached only when ending the call did not throw. The integer the call returns is
                // ignored.
                this.statusLabel.Text = "Your profile has been updated.";
            }
            catch (Exception e)
            {
                this.statusLabel.Text += e.ToString();
            }
        }
        #endregion
        // Required to initialize variables
        private void InitializeComponent()
        {
            mainPanel = this.FindName("mainPanel") as StackPanel;
            welcomeLabel = this.FindName("welcomeLabel") as Label;
            statusLabel = this.FindName("statusLabel") as Label;
            loginPanel = this.FindName("loginPanel") as StackPanel;
            usernameTextBox = this.FindName("usernameTextBox") as TextBox;
            passwordTextBox = this.FindName("passwordTextBox") as TextBox;
            loginButtonPanel = this.FindName("loginButtonPanel") as StackPanel;
            profilePanel = this.FindName("profilePanel") as StackPanel;
            fullnameTextBox = this.FindName("fullnameTextBox") as TextBox;
            streetTextBox = this.FindName("streetTextBox") as TextBox;
            cityTextBox = this.FindName("cityTextBox") as TextBox;
            stateTextBox = this.FindName("stateTextBox") as TextBox;
            zipcodeTextBox = this.FindName("zipcodeTextBox") as TextBox;
            logoutButtonPanel = this.FindName("logoutButtonPanel") as StackPanel;
        }
    }
}
