/*
 * Adapts the GartaRix client to the scheduler transport interface. Job ids travel as strings and
 * are parsed to GUIDs, so a non-GUID id throws FormatException. Each instance owns one client,
 * whose timeout comes from the NetworkTimeout setting.
 */
using System;
using System.Collections.Generic;
using System.IO;

using GartaRix.IM.Models;
using GartaRix.Client;

namespace GartaRix.IM.Transports
{

	internal class GartaRixTransport : ISchedulerTransport
	{

		GartaRixClient _client;

		public GartaRixTransport()
		{
			_client = new GartaRixClient();

			_client.Timeout = Properties.Settings.Default.NetworkTimeout;
		}

		public void SetCredentials(
			string user, 
			string password
	   		)
		{

			// A password given with no user is passed on alone. Every other case ignores both
			// arguments and uses the configured account user and password.
			if(String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(password))
			{
				_client.SetCredentials(password);
			} 
			else
			{
				_client.SetCredentials(
					Configuration.Account.User,
					Configuration.Account.Password);
			}

		}

		public void SetServiceUrl(
			string url
			)
		{
			if (!String.IsNullOrEmpty(url))
			{
				_client.ServiceAddress = url;
			}
		}

		public FaxAccount GetFaxAccount()
		{
			return _client.GetFaxAccount();
		}

		public FaxReceive GetFax(string id)
		{

			return _client.GetFax(Guid.Parse(id), null);
		}

		public FaxStatus GetFaxStatus(string id)
		{
			return _client.GetFaxStatus(Guid.Parse(id));
		}

		public int GetUnreadFaxCount()
		{

			return _client.GetUnreadFaxCount(0);
		}

		public List<FaxReceive> GetUnreadFaxList(int count)
		{

			return _client.GetUnreadFaxList(count);
		}

		public bool MarkFaxReceived(string id)
		{
			// Always returns true; a failure surfaces as an exception from the client.
			_client.SetFaxReceived(Guid.Parse(id), null, false);
			return true;
		}

		public FaxStatus SendFax(FaxSend fax)
		{

			return _client.SendFax(fax);
		}


		public FaxStatus SendFax(string dialNumber, string file, string localId, string callerId, string tag, string tz)
		{


			// The whole file is read into memory, and a missing or unreadable file throws to the
			// caller.
			FaxSend fax = new FaxSend()
			{
				DialNumber = dialNumber,
				FaxImage = File.ReadAllBytes(file),
				LocalId = localId,
				CallerId = callerId,
				Tag = tag,
				TZ = tz
			};

			return _client.SendFax(fax);
		}


		public bool Start()
		{
			return true;
		}

		public void Stop()
		{
		}

    }
}
