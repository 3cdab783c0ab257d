/*
 * Client proxy for the profile service. It reads and writes the current user's profile properties,
 * either synchronously through Invoke or asynchronously through BeginInvoke and EndInvoke pairs.
 * Every call sends authenticatedUserOnly as the string "false" alongside its data. Each result is
 * the first element of the returned object array, cast to the type named in the request: a
 * string-to-object dictionary for reads and an int for writes. An asynchronous result is obtained
 * only by passing the IAsyncResult from a Begin method to its matching End method.
 */
using System;
using System.Collections.Generic;
using System.Windows.Browser.Net;

namespace SilverlightProviderDemo
{
    public class ProfileService : SoapHttpClientProtocol
	{
		public ProfileService()
		{
			// Default endpoint; MainPage overwrites Url with a startup argument after constructing
			// each instance.
			this.Url = @"http://localhost:55000/Profile_JSON_AppService.axd";
		}

		#region WebMethods
		public System.Collections.Generic.Dictionary<string, object> GetPropertiesForCurrentUser(System.String[] properties)
		{
			object[] results = this.Invoke("GetPropertiesForCurrentUser",
                new ServiceParameter[] {
                    new ServiceParameter("properties", properties),
                    new ServiceParameter("authenticatedUserOnly", "false") },
                typeof(Dictionary<string, object>));
			// The typeof argument names the reply type that this cast expects.
			return ((Dictionary<string, object>)(results[0]));
		}

		public IAsyncResult BeginGetPropertiesForCurrentUser(System.String[] properties, AsyncCallback callback, object asyncState)
		{
			return this.BeginInvoke("GetPropertiesForCurrentUser",
                new ServiceParameter[] {
                    new ServiceParameter("properties", properties),
                    new ServiceParameter("authenticatedUserOnly", "false") },
                typeof(Dictionary<string,object>),                     
                callback, asyncState);

		}

        public System.Collections.Generic.Dictionary<string, object> EndGetPropertiesForCurrentUser(IAsyncResult asyncResult)
		{
            // Takes the IAsyncResult returned by BeginGetPropertiesForCurrentUser; the dictionary
            // is the first element of the results.
            object[] results = EndInvoke(asyncResult);
			return (System.Collections.Generic.Dictionary<string, object>)(results[0]);
		}

		public int SetPropertiesForCurrentUser(System.Collections.Generic.Dictionary<string, object> values)
		{
            object[] results = this.Invoke("SetPropertiesForCurrentUser",
                new ServiceParameter[] {
                    new ServiceParameter("values", values),
                    new ServiceParameter("authenticatedUserOnly", "false") },
                typeof(int)
            );
			// Unboxing to int throws if the first element is null or is not a boxed int.
			return ((int)(results[0]));
		}

		public IAsyncResult BeginSetPropertiesForCurrentUser(System.Collections.Generic.Dictionary<string, object> values, AsyncCallback callback, object asyncState)
		{
			return this.BeginInvoke("SetPropertiesForCurrentUser",
                new ServiceParameter[] {
                    new ServiceParameter("values", values),
                    new ServiceParameter("authenticatedUserOnly", "false") },
                typeof(int),
                callback, asyncState);
		}

		/// <summary>
		/// A failed call throws here, so the caller can tell it from a saved profile.
		/// </summary>
		public int EndSetPropertiesForCurrentUser(IAsyncResult asyncResult)
		{
            object[] results = EndInvoke(asyncResult);
            // Unboxing to int throws if the first element is null or is not a boxed int, just as
            // in the synchronous call.
            return ((int)(results[0]));
		}
		#endregion // WebMethods
	}
}
