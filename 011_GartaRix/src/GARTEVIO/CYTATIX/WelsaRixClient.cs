using System;
using System.Net;
using System.IO;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Web;
using System.Web.Script.Serialization;
using GartaRix.Web.Rest;
using GARTEVIO.CYTATIX;

namespace GARTEVIO.CYTATIX
{
	/// <summary>
	/// Fax Client API.  The WelsaRixClient class provides an object-oriented interface
	/// to the fax web services.  This wrapper class acts as a convenience class to avoid
	/// making direct calls to the web services.
	/// </summary>
	public class WelsaRixClient
	{
		private const string REST_API_URL = "https://na.connect.faxservice.example/rest/{0:.0}/api";
		GARTEVIO.CYTATIX.fxApi.wfApi api = new GARTEVIO.CYTATIX.fxApi.wfApi();

		private string _auth;
		private HttpStatusCode _statusCode = HttpStatusCode.ServiceUnavailable;
		private string _response;
		private int _timeout;
		private decimal _ver;
		private string _base;
		private JavaScriptSerializer _json = new JavaScriptSerializer();

		/// <summary>
		/// Gets the HTTP status code from the last web request.
		/// </summary>
		public HttpStatusCode StatusCode
		{
			get { return _statusCode; }
		}

		/// <summary>
		/// Gets whether the HTTP status code from the last web request indicates success.
		/// </summary>
		public bool IsOK
		{
			get { return _statusCode == HttpStatusCode.OK; }
		}

		/// <summary>
		/// Gets the base address of the web service.
		/// </summary>
		public string ServiceAddress
		{
			get { return _base; }
		}

		/// <summary>
		/// Gets/sets the web request timeout in seconds.
		/// </summary>
		public int Timeout
		{
			get { return _timeout; }
			set { _timeout = value; }
		}

		/// <summary>
		/// Gets/sets the REST API version of the web service. (default = 2.0)
		/// </summary>
		public string Version
		{
			get { return _ver.ToString(".0", CultureInfo.InvariantCulture); }
			set
			{
				// decimal.Parse and the ".0" format both use the invariant culture. "2" gives
				// _ver 2 and a base ending "/rest/2.0/api". _base is set only here, so every
				// constructor must assign Version before any REST call.
				_ver = decimal.Parse(value, CultureInfo.InvariantCulture);
				_base = string.Format(CultureInfo.InvariantCulture, REST_API_URL, _ver);
			}
		}

		/// <summary>
		/// Gets the response body from the last web request.
		/// </summary>
		public string Response
		{
			get { return _response; }
		}

		/// <summary>
		/// Initializes a new instance of the WelsaRixClient object.
		/// </summary>
		public WelsaRixClient()
		{
			// Sets _base, which REST requests need.
			Version = "2";
		}

		/// <summary>
		/// Initializes a new instance of the WelsaRixClient object with the specified user name and password.
		/// </summary>
		/// <param name="user">The user name used to authenticate the web request.</param>
		/// <param name="password">The password used to authenticate the web request.</param>
		public WelsaRixClient(string user, string password)
			: this()
		{
			SetCredentials(user, password);
		}

		/// <summary>
		/// Authenticates the user name and password with the web service and keeps
		/// the resulting account id for later requests.
		/// </summary>
		/// <param name="user">The user name used to authenticate the web request.</param>
		/// <param name="password">The password used to authenticate the web request.</param>
		public void SetCredentials(string user, string password)
		{

			// An empty user clears the credentials without calling the service. SOAP calls that
			// need an account id then return Unauthorized, an empty list or 0.
			if (string.IsNullOrEmpty(user))
			{
				_auth = null;
				return;
			}

			if (password == null)
				password = "";

			// This is a network call, and exceptions from the SOAP service are not caught here, so
			// the two-argument constructor can throw. Only a positive id counts as a login.
			long accountId = api.AuthenticateUser(user, password);
			if (accountId > 0)
				_auth = accountId.ToString();
			else
				_auth = null;
		}

		public void SetUrl(string url)
		{
			// Changes only the SOAP endpoint. REST requests still use ServiceAddress.
			api.Url = url;
		}

		/// <summary>
		/// Builds a web service address from the given path.
		/// </summary>
		/// <param name="url">The URL path of the web service request.</param>
		/// <returns>The full address of the web service request.</returns>
		public string GetUrl(string url)
		{
			// url must be non-empty. A leading slash is optional: "accounts" and "/accounts" both
			// give _base + "/accounts".
			if (url[0] != '/')
				return _base + "/" + url;
			else
				return _base + url;
		}

		/// <summary>
		/// Performs a REST API request with the specified parameters.
		/// </summary>
		/// <param name="url">The URL path of the web service request.</param>
		/// <param name="method">The HTTP method (GET/POST) used to perform the request.</param>
		/// <param name="vars">The collection of variables to pass as parameters to POST requests.</param>
		/// <param name="json">Sends an object via JSON as the body of the POST request. (optional)</param>
		/// <returns>The string contents of the HTTP response body.</returns>
		public string Request(string url, string method, Hashtable vars, object json = null)
		{
			url = GetUrl(url);
			// Reset so that a failed call returns null and a failing status rather than the
			// previous body and status.
			_response = null;
			_statusCode = HttpStatusCode.ServiceUnavailable;

			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			// Timeout is in seconds, so 30 becomes 30000 ms. Zero or less leaves the
			// HttpWebRequest default of 100 seconds.
			if (_timeout > 0)
				req.Timeout = _timeout * 1000;

			// The header carries the account id kept by SetCredentials. With no credentials it is
			// just "Basic ".
			string authInfo = "Basic " + _auth;
			req.Headers.Add("Authorization", authInfo);

			req.Method = method.ToUpper();
			if (req.Method == "POST")
			{
				byte[] postBytes = null;

				// A JSON body takes precedence over vars. Form keys go unencoded and values are
				// URL-encoded, with a trailing '&': ids "a,b" becomes "ids=a%2cb&".
				if (json != null)
				{
					postBytes = Encoding.UTF8.GetBytes(_json.Serialize(json));
					req.ContentType = "application/json";
				}
				else if (vars != null)
				{
					StringBuilder sb = new StringBuilder();
					foreach (DictionaryEntry de in vars)
						sb.Append(de.Key.ToString() + "=" + HttpUtility.UrlEncode(de.Value.ToString()) + "&");

					postBytes = Encoding.UTF8.GetBytes(sb.ToString());
					req.ContentType = "application/x-www-form-urlencoded";
				}

				req.ContentLength = postBytes.Length;

				// This is a process-wide setting. ServicePoints created afterwards also send their
				// body without waiting for a 100-Continue reply.
				ServicePointManager.Expect100Continue = false;
				// Write errors here fall outside the try below and reach the caller. The public
				// wrappers catch them.
				using (Stream os = req.GetRequestStream())
				{
					os.Write(postBytes, 0, postBytes.Length);
					os.Close();
				}
			}

			try
			{
				// Only a 200 response has its body read. Any other success code leaves Response
				// null.
				HttpWebResponse response = (HttpWebResponse)req.GetResponse();
				_statusCode = response.StatusCode;
				if (response.StatusCode == HttpStatusCode.OK)
				{
					using (Stream stream = response.GetResponseStream())
					{
						using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
						{
							_response = sr.ReadToEnd();
							sr.Close();
						}
						stream.Close();
					}
				}
				response.Close();
			}
			catch (WebException wex)
			{
				// A failure with no response, such as a timeout or a name lookup error, leaves the
				// status code at ServiceUnavailable.
				HttpWebResponse response = (HttpWebResponse)wex.Response;
				if (response != null)
				{
					_statusCode = response.StatusCode;
					response.Close();
				}
			}

			return _response;
		}

		/// <summary>
		/// Performs a REST API request with the specified parameters.
		/// </summary>
		/// <param name="url">The URL path of the web service request.</param>
		/// <param name="method">The HTTP method (GET/POST) used to perform the request.</param>
		/// <returns>The string contents of the HTTP response body.</returns>
		public string Request(string url, string method)
		{
			return Request(url, method, null, null);
		}

		/// <summary>
		/// Gets an account.  The account credentials must have been set with SetCredentials().
		/// </summary>
		/// <returns>The FaxAccount object or null if the request failed.</returns>
		public FaxAccount GetFaxAccount()
		{
			FaxAccount account = null;

			try
			{
				// Returns null when the request fails or the status is not 200.
				string xml = Request("accounts", "GET");
				if (IsOK)
					account = _json.Deserialize<FaxAccount>(xml);
			}
			catch (Exception ex) {
				Console.WriteLine("exception: " + ex.Message);
			}

			return account;
		}

		/// <summary>
		/// Sends a fax.  The account credentials must have been set with SetCredentials().
		/// </summary>
		/// <param name="number">The fax number to send the fax to.</param>
		/// <param name="file">The file path of the image to be sent.</param>
		/// <param name="localId">The local identification for the fax (optional).</param>
		/// <param name="callerId">The caller id used to send the fax (optional).</param>
		/// <param name="tag">A user defined string to be included with the fax (optional).</param>
		/// <param name="tz">The time zone used to resolve any scheduling related to the send request (optional).</param>
		/// <returns>The FaxStatus object related to the fax request.</returns>
		public FaxStatus SendFax(string number, string file, string localId = null, string callerId = null, string tag = null, string tz = null)
		{
			FaxStatus fstatus = new FaxStatus();
			int pages = 0;
			byte[] data;

			try
			{
				// PDF and RTF files go through unchanged. Anything else must load as an image with
				// at least one page, or the fax is rejected before any service call.
				data = File.ReadAllBytes(file);
				if (IsDocument(data))
				{
					pages = 0;
				}
				else
				{
					pages = GetImagePageCount(data);
					if (pages == 0)
					{
						fstatus.FaxResult = FaxResult.InvalidOrMissingFile;
						return fstatus;
					}
				}
			}
			catch
			{
				fstatus.FaxResult = FaxResult.FileError;
				return fstatus;
			}

			// From here the result stays Error unless the service returns a positive message id,
			// so any exception below leaves Error.
			fstatus.FaxResult = FaxResult.Error;
			try
			{
				long accountId = -1;

				// One-element arrays: index 0 pairs the fax number with its flags and the file
				// name with its bytes.
				string[] emailaddress = new string[] { "" };
				string[] faxnumber = new string[] { number };
				bool[] vp = new bool[] { false };
				bool[] ofa = new bool[] { false };

				string[] iffile = new string[] { System.IO.Path.GetFileName(file) };
				object[] filedata = new object[] { data };

				// _auth is either null or a positive id string. Null means there was no successful
				// login.
				if (!long.TryParse(_auth, out accountId))
					fstatus.FaxResult = FaxResult.Unauthorized;
				else
				{
					string msgId = api.SendMessage(accountId, string.Empty, string.Empty, "Fax from CYTATIX", string.Empty, new string[] { string.Empty }, new string[] { string.Empty }, emailaddress, faxnumber, vp, iffile, filedata, ofa);
					long myMsgId = 0;
					if (long.TryParse(msgId, out myMsgId))
					{
						if (myMsgId > 0)
						{
							fstatus.FaxResult = FaxResult.InProgress;
							fstatus.JobId = myMsgId.ToString();
						}
					}
				}

			}
			catch (Exception ex) {
				Console.WriteLine("send fax exception: " + ex.Message);
			}

			return fstatus;
		}

		/// <summary>
		/// Gets the number of pending faxes and available channels.
		/// </summary>
		/// <returns>The PendingFaxResult object or null if the request failed.</returns>
		public PendingFaxResult GetPendingFaxes()
		{
			PendingFaxResult result = null;

			try
			{
				string xml = Request("outbox?a=pending", "GET");
				if (IsOK)
					result = _json.Deserialize<PendingFaxResult>(xml);
			}
			catch (Exception ex) {
				Console.WriteLine("exception: " + ex.Message);
			}

			return result;
		}

		/// <summary>
		/// Gets the status of the specified fax.  The account credentials must have been set with SetCredentials().
		/// </summary>
		/// <param name="id">The identification number of the fax job.</param>
		/// <returns>The FaxStatus object related to the fax request.</returns>
		public FaxStatus GetFaxStatus(string id)
		{
			FaxStatus fstatus = new FaxStatus();
			// JobId is set even when the lookup fails. A null status text throws and is caught,
			// leaving the defaults.
			fstatus.JobId = id;

			try
			{
				string sResult = api.GetMessageStatus(id);

				// Status text is matched by substring, so several entries can hit. The loop below
				// runs second and overrides any State set here.
				string[] failedList = new string[] { "Completed", "Failed", "Blocked", "In Queue", "In Schedule", "Awaiting Approval", "Approved", "Disapproved", "On Hold - Schedule", "On Hold - Queue", "Cancelled", "Rendering Failed", "Partial Failed", "On Hold - Message", "No Permission", "In Render Queue", "Pause", "Purged", "Deleted" };
				foreach (string s in failedList)
				{
					if (sResult.Contains(s))
					{
						fstatus.State = FaxState.Idle;
					}
				}

				string[] failedList2 = new string[] { "Processing", "Re - Attempting", "Uploading", "Receiving" };
				foreach (string s in failedList2)
				{
					if (sResult.Contains(s))
					{
						fstatus.State = FaxState.Initializing;
					}
				}

				// First match wins, so the order matters: "Rendering Failed" must come before both
				// "Failed" and "Rendering", and "On Hold" covers all three on-hold variants.
				// Status text that matches nothing gives NotImplemented.
				if (sResult.Contains("In Queue") || sResult.Contains("In Schedule") || sResult.Contains("On Hold"))
				{
					fstatus.FaxResult = FaxResult.InProgress;
				}
				else if (sResult.Contains("Rendering Failed"))
				{
					fstatus.FaxResult = FaxResult.FileError;
				}
				else if (sResult.Contains("Failed"))
				{
					fstatus.FaxResult = FaxResult.Error;
				}
				else if (sResult.Contains("Cancelled"))
				{
					fstatus.FaxResult = FaxResult.Cancelled;
				}
				else if (sResult.Contains("Blocked"))
				{
					fstatus.FaxResult = FaxResult.DestinationBlackListed;
				}
				else if (sResult.Contains("Deleted"))
				{
					fstatus.FaxResult = FaxResult.ItemNotFound;
				}
				else if (sResult.Contains("No Permission") || sResult.Contains("Disapproved"))
				{
					fstatus.FaxResult = FaxResult.Unauthorized;
				}
				else if (sResult.Contains("Sending"))
				{
					fstatus.State = FaxState.Sending;
					fstatus.FaxResult = FaxResult.InProgress;
				}
				else if (sResult.Contains("Rendering"))
				{
					fstatus.State = FaxState.Conversion;
					fstatus.FaxResult = FaxResult.InProgress;
				}
				else if (sResult.Contains("Completed"))
				{
					fstatus.State = FaxState.Idle;
					fstatus.FaxResult = FaxResult.Success;
				}
				else
				{
					fstatus.FaxResult = FaxResult.NotImplemented;
				}

				// Transaction details are fetched only for jobs that are no longer in progress.
				// Fields are assigned in order, so a parse error part way keeps the ones already
				// set.
				if (fstatus.FaxResult != FaxResult.InProgress)
				{
					string xml = api.GetMessageDetails(id);
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(xml);
					XmlNode tnode = doc.DocumentElement.SelectSingleNode("Transactions/TransactionDetails");
					if (tnode != null)
					{
						try
						{

							fstatus.ConnectSpeed = int.Parse(tnode["TransmitSpeed"].InnerText);
							fstatus.PagesDelivered = int.Parse(tnode["PageSent"].InnerText);
							fstatus.RemoteId = tnode["RemoteCSID"].InnerText;
							fstatus.CompletedOn = DateTime.Parse(tnode["CompleteDate"].InnerText);
							XmlNode cnode = tnode.SelectSingleNode("Attempts/TransmissionDetails");
							if (cnode != null)
							{
								fstatus.ConnectTime = int.Parse(cnode["CallDuration"].InnerText);
							}
						}
						catch
						{
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("status exception: " + ex.Message);
			}

			return fstatus;
		}

		/// <summary>
		/// Waits for status changes of any type via the FaxProgress events. (optional)
		/// </summary>
		/// <param name="wait">The time in seconds to wait for status change events.</param>
		/// <returns>The FaxEventStatus object describing the events that occurred.</returns>
		public FaxEventStatus WaitForFaxEvents(int wait)
		{
			return WaitForFaxEvents(wait, null);
		}

		/// <summary>
		/// Waits for specific status changes via the FaxProgress events. (optional)
		/// </summary>
		/// <param name="wait">The time in seconds to wait for status change events.</param>
		/// <param name="type">Specifies the type of events -- FaxReceive, FaxComplete, FaxStatus (default 'any'). (optional).</param>
		/// <returns>The FaxEventStatus object describing the events that occurred.</returns>
		public FaxEventStatus WaitForFaxEvents(int wait, string type)
		{
			FaxEventStatus fstatus = new FaxEventStatus();

			try
			{
				// wait is passed to the server in seconds. A set Timeout shorter than wait ends
				// the request first. On failure the returned flags are all false.
				string uri = string.Format("status?wait={0}&type={1}", wait, type != null ? type : "any");
				string xml = Request(uri, "GET");
				if (IsOK)
					fstatus = _json.Deserialize<FaxEventStatus>(xml);
			}
			catch { }

			return fstatus;
		}

		/// <summary>
		/// Gets the status of the specified faxes.  The account credentials must have been set with SetCredentials().
		/// </summary>
		/// <param name="ids">The identification numbers of the fax jobs.</param>
		/// <returns>The list of FaxStatus objects related to the fax requests.</returns>
		public List<FaxStatus> GetFaxStatus(List<Guid> ids)
		{
			try
			{
				StringBuilder list = new StringBuilder();
				// Ids are joined with commas and sent as one form field: two ids give
				// "ids=<id1>,<id2>" before encoding. A null list ends in the catch and returns
				// null.
				foreach (Guid id in ids)
				{
					if (list.Length > 0)
						list.Append(",");

					list.Append(id.ToString());
				}

				Hashtable vars = new Hashtable();
				vars.Add("ids", list.ToString());
				string json = Request("status", "POST", vars, null);
				if (IsOK)
					return _json.Deserialize<List<FaxStatus>>(json);
			}
			catch (Exception ex) {
				Console.WriteLine("status exception: " + ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Gets the number of unread faxes in the users inbox.  The account credentials must have been set with SetCredentials().
		/// </summary>
		/// <returns>The number of unread faxes in the users inbox.</returns>
		public int GetUnreadFaxCount()
		{
			int iCount = 0;
			long mAccountId = -1;

			// long.TryParse leaves mAccountId at 0 on failure, so without credentials this returns
			// 0. SOAP exceptions here are not caught.
			if (!long.TryParse(_auth, out mAccountId))
			{
				return (int)(mAccountId);
			}

			// The count is the length of the returned id list, capped at 1000000.
			string[] arrFaxIds = api.GetMessageList(mAccountId, "inbox", false, false, 1000000);
			if (arrFaxIds != null)
			{
				iCount = arrFaxIds.Length;
			}

			return iCount;
		}

		/// <summary>
		/// Gets the number of unread faxes, optionally waiting for new faxes to arrive.
		/// </summary>
		/// <param name="wait">The time in seconds to wait for unread faxes.</param>
		/// <returns>The number of unread faxes in the users inbox.</returns>
		public int GetUnreadFaxCount(int wait)
		{
			int count = 0;

			try
			{
				// With wait above 0 the server holds the request until faxes arrive or wait
				// seconds pass; 30 gives "inbox?a=unread&wait=30". Any failure returns 0, the same
				// as an empty inbox.
				string uri = wait > 0 ? "inbox?a=unread&wait=" + wait : "inbox?a=unread";
				string xml = Request(uri, "GET");
				if (IsOK)
					count = _json.Deserialize<UnreadFaxResult>(xml).UnreadFaxes;
			}
			catch (Exception ex) {
				Console.WriteLine("exception: " + ex.Message);
			}

			return count;
		}

		/// <summary>
		/// Gets a list of all of the unread faxes in the users inbox with the fax image.  The account credentials must have been set with SetCredentials().
		/// If there are many faxes in the inbox, processing this list may take a significant amount of time.  Using the maxCount parameter to reduce
		/// the overall number of faxes processed may be preferrable in these situations.
		/// </summary>
		/// <param name="maxCount">The maximum number of faxes to return. (optional)</param>
		/// <returns>A list of faxes in the users inbox.</returns>
		public List<FaxReceive> GetUnreadFaxList(int maxCount)
		{
			List<FaxReceive> faxList = new List<FaxReceive>();
			long accountId = -1;

			try
			{
				if (!long.TryParse(_auth, out accountId))
				{
					return faxList;
				}

				List<string> messages = new List<string>();

				// 0 means no limit and is sent as 1000000.
				if (maxCount == 0)
				{
					messages = api.GetMessageList(accountId, "inbox", false, false, 1000000).ToList();
				}
				else
				{
					messages = api.GetMessageList(accountId, "inbox", false, false, maxCount).ToList();
				}

				// An exception stops the loop but keeps the faxes already added, so the result can
				// be partial. Faxes are not marked read here.
				foreach (string id in messages)
				{
					FaxReceive frec = new FaxReceive();

					string sResult = api.GetMessageDetails(id);
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(sResult);
					XmlNodeList tnodes = doc.SelectNodes("/MessageDetails/Transactions/TransactionDetails/Attempts/TransmissionDetails");
					string tid = doc.SelectSingleNode("/MessageDetails/Transactions/TransactionDetails/TransactionID").InnerText;
					foreach (XmlNode tnode in tnodes)
					{
						frec.FaxResult = FaxResult.Success;
						frec.JobId = id;
						frec.CalledNumber = tnode["CalledNumber"].InnerText;
						frec.CallingNumber = tnode["CallingNumber"].InnerText;
						frec.PagesReceived = int.Parse(tnode["PageSent"].InnerText);
						frec.RemoteId = tnode["RemoteCSID"].InnerText;
						frec.ConnectTime = int.Parse(tnode["TransmitDuration"].InnerText);
						frec.ConnectSpeed = int.Parse(tnode["TransmitSpeed"].InnerText);
						frec.ReceivedOn = DateTime.Parse(tnode["CompleteDate"].InnerText);
						byte[] imagebytes = null;

						// The image is fetched by transaction id, not message id, as TIF bytes.
						api.DownloadMessageByte(tid, "TIF", 0, out imagebytes);
						frec.FaxImage = Convert.ToBase64String(imagebytes);

						faxList.Add(frec);
						frec = new FaxReceive();
					}
				}

			}
			catch (Exception ex)
			{
				Console.WriteLine("exception: " + ex.Message);
			}

			if (faxList == null)
			{
				faxList = new List<FaxReceive>();
			}

			return faxList;
		}

		/// <summary>
		/// Gets a list of all of the unread faxes in the users inbox with the fax image.  The account credentials must have been set with SetCredentials().
		/// </summary>
		/// <returns>A list of faxes in the users inbox.</returns>
		public List<FaxReceive> GetUnreadFaxList()
		{
			return GetUnreadFaxList(0);
		}

		/// <summary>
		/// Gets the fax for the specified id.  The account credentials must have been set with SetCredentials().
		/// </summary>
		/// <param name="id">The identification number of the fax.</param>
		/// <returns>The FaxReceive object.</returns>
		public FaxReceive GetFax(Guid id)
		{
			FaxReceive fax = null;

			try
			{
				string xml = Request("inbox?a=get&id=" + id.ToString(), "GET");
				if (IsOK)
					fax = _json.Deserialize<FaxReceive>(xml);
			}
			catch (Exception ex) {
				Console.WriteLine("exception: " + ex.Message);
			}

			return fax;
		}

		/// <summary>
		/// Gets the next unread fax.  The account credentials must have been set with SetCredentials().
		/// </summary>
		/// <param name="download">Whether to retrieve the fax image and mark the fax as read. (optional)</param>
		/// <returns>The next unread FaxReceive object or null if no unread faxes were found.</returns>
		public FaxReceive GetNextUnreadFax(bool download = false)
		{
			FaxReceive fax = null;
			long accountId = -1;

			if (!long.TryParse(_auth, out accountId))
			{
				return fax;
			}

			try
			{
				List<string> messages = new List<string>();

				// Asks for a single message.
				messages = api.GetMessageList(accountId, "inbox", false, false, 1).ToList();
				if (messages.Count == 0 || messages == null)
				{
					return fax;
				}

				foreach (string id in messages)
				{
					FaxReceive frec = new FaxReceive();

					string sResult = api.GetMessageDetails(id);
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(sResult);
					XmlNodeList tnodes = doc.SelectNodes("/MessageDetails/Transactions/TransactionDetails/Attempts/TransmissionDetails");
					string tid = doc.SelectSingleNode("/MessageDetails/Transactions/TransactionDetails/TransactionID").InnerText;
					foreach (XmlNode tnode in tnodes)
					{
						frec.FaxResult = FaxResult.Success;
						frec.JobId = id;
						frec.CalledNumber = tnode["CalledNumber"].InnerText;
						frec.CallingNumber = tnode["CallingNumber"].InnerText;
						frec.PagesReceived = int.Parse(tnode["PageSent"].InnerText);
						frec.RemoteId = tnode["RemoteCSID"].InnerText;
						frec.ConnectTime = int.Parse(tnode["TransmitDuration"].InnerText);
						frec.ConnectSpeed = int.Parse(tnode["TransmitSpeed"].InnerText);
						frec.ReceivedOn = DateTime.Parse(tnode["CompleteDate"].InnerText);
						byte[] imagebytes = null;

						// The image is downloaded even when download is false. Only with download
						// is it attached and the fax marked read.
						api.DownloadMessageByte(tid, "TIF", 0, out imagebytes);

						// fax is assigned before the image and mark-as-read steps, so an exception
						// in MarkMsgAsRead still returns the parsed fax.
						fax = frec;


						if (download)
						{
							frec.FaxImage = Convert.ToBase64String(imagebytes);
							api.MarkMsgAsRead(accountId, id);
						}
					}
				}
			}
			catch (Exception ex) {
				Console.WriteLine("exception: " + ex.Message);
			}

			return fax;
		}

		/// <summary>
		/// Marks the correspondence for the specified fax id as received.  This should be called
		/// after successfully processing the fax image returned by GetFax(), GetUnreadFaxList(), or GetNextUnreadFax()
		/// to ensure the fax is removed from the inbox.
		/// The account credentials must have been set with SetCredentials().
		/// </summary>
		/// <param name="id">The identification number of the fax being marked.</param>
		public void MarkFaxReceived(Guid id)
		{
			try
			{
				// The response is ignored. Check StatusCode or IsOK afterwards.
				Request("inbox?a=received&id=" + id.ToString(), "GET");
			}
			catch (Exception ex) {
				Console.WriteLine("exception: " + ex.Message);
			}
		}


		#region "utils"
		/// <summary>
		/// Gets the number of pages from the specified image.
		/// </summary>
		/// <param name="image">The bytes of the image.</param>
		/// <returns>The number of pages in the image.  0 if the image is invalid.</returns>
		public int GetImagePageCount(byte[] image)
		{
			if (image == null)
				return 0;

			int pageCount = 0;

			try
			{
				// GDI+ needs the stream open for the image's lifetime, hence the nested usings.
				// Any load or frame-count error yields 0.
				using (MemoryStream ms = new MemoryStream(image))
				{
					using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms))
					{
						// Counts frames in the Page dimension, so a multi-page TIFF gives one per
						// page.
						pageCount = img.GetFrameCount(FrameDimension.Page);
					}
				}
			}
			catch { }

			return pageCount;
		}

		/// <summary>
		/// Decides by leading bytes only. Everything else takes the image path in SendFax.
		/// </summary>
		private bool IsDocument(byte[] data)
		{
			try
			{
				if (data != null && data.Length >= 4)
				{
					//pdf '%pdf'
					if (data[0] == 0x25 && data[1] == 0x50 && data[2] == 0x44 && data[3] == 0x46)
						return true;

					//rtf '{\rtf'
					if (data[0] == 0x7b && data[1] == 0x5c && data[2] == 0x72 && data[3] == 0x74 && data[4] == 0x66)
						return true;
				}
			}
			catch { }

			return false;
		}
		#endregion
	}
}
