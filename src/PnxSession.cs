/*
 * Keeps a session id and its start time in browser session storage and ties that session to a
 * Facebook login. StartFbSession waits for the Facebook API, then starts a session under the
 * user's Facebook id. If no Facebook session is active yet, it loads the user's data, activates
 * the session, merges the data into the user and calls back. Without an id it falls back to a
 * guest session. IsInSession holds only after ActivateSession and only while the user has data.
 */
using System;
using System.Linq;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
using Nsb;
using Nsb.Classes;

namespace LanneVan
{
	public class
	PnxSession : PnxUser
	{
		public const string SessionKey      = "PnxSessionId";
		public const string SessionTimeKey  = "PnxSessionTime";
		public const string SessionDataKey  = "PnxSessionData";

		public const string UserLog         = "SessionLog";

		static string _lastSid;
		/// <summary>
		/// _fbSessionTmr holds the pending poll timer. _maxFbSessionWait is OnFbSession's deadline
		/// in milliseconds, where 0 means no wait is running.
		/// </summary>
		static int    _fbSessionTmr;  static int _maxFbSessionWait;

		public static int MaxSessionTime    = 900000; // end of session after 15 min


		//-- Session -----------------------------------------------------------
		public static string Sid                {                                  get { return Storage.GetSession(SessionKey).As<string>();       } }
		public static bool   IsInSession        { get {string sid = Storage.GetSession(SessionKey).As<string>();
				// An id stored by StartSession alone does not count until ActivateSession copies
				// it into _lastSid.
				if (String.IsNullOrEmpty(sid) || sid != _lastSid) return false;
				return  UserInstance.HasData;    }}

		public static void  StartSession(string id) {
			// _lastSid takes the previous id, so a new id set here leaves IsInSession false until
			// activation.
			_lastSid = Storage.GetSession(SessionKey).As<string>();
			id       = id ?? Formulas.NewId;
			Storage.SetSession(SessionKey,      id);
			Storage.SetSession(SessionTimeKey,  new Date().GetTime());
			}
		public static void  ActivateSession(string id) { StartSession(id);
			_lastSid = Storage.GetSession(SessionKey).As<string>(); }
		public static void  FailSession()               { Storage.RemoveSession(SessionKey); }

		//-- FB Session -----------------------------------------------------------
		public static bool IsInFbSession {
			get { FbDataResult fbd = FbApi.FbData;  if (fbd == null || String.IsNullOrEmpty(fbd.id)) return false; return IsInSession; }
			}

		public static void OnFbSession(Action fn) {
			Window.ClearTimeout(_fbSessionTmr);
			var now = new Date().GetTime();
			// The first call sets the deadline to now plus 60000 ms, and polling repeats every 53
			// ms. After the deadline it gives up silently and resets the deadline to 0.
			if (_maxFbSessionWait == 0) _maxFbSessionWait = now + 60000;
			if  (now > _maxFbSessionWait) { _maxFbSessionWait = 0; return; }

			if (!IsInFbSession)                       _fbSessionTmr = Window.SetTimeout(() => OnFbSession(fn), 53);
			else                { _maxFbSessionWait = 0; fn(); }
			}

		//-- Unified Session -----------------------------------------------------

		[AlternateSignature]
		public static extern void StartFbSession();
		public static void StartFbSession(Action<Awaiter.Await,FbDataResult> fn) {
			// If the API is not loaded, TryLoaded gets a retry of this same call and we return.
			if (!FbApi.TryLoaded(()=>StartFbSession(fn))) return;

			var fbid   = Script.Literal("FB.getUserID()").As<string>();
			Inform.Event(Script.Literal("arguments"), string.Format("fbid={0}", fbid));

			if (!String.IsNullOrEmpty(fbid)) {
				StartSession(fbid);
				if (!IsInFbSession) new Awaiter.Await().AddAw (FbApi.GetUserAw,  fbid).
				                                        HandleDl("Ajax Load Error", Awaiter.Await.RethrowAw).
				                                        AddDl((Awaiter.Await aw) => {

					FbDataResult fbd = FbApi.FbData;
					if (fbd != null) {
						ActivateSession(fbd.id);
						Storage.SetSession(SessionDataKey, fbd);

						UserInstance.SetNewUser("FB", fbd.id);
						Ping("StartFbSession", string.Format("{0}, converted from {1}", fbd.name, UserInstance.LastUserId));
						UserInstance.MergeUserData(fbd, "FB");
						}
					if (fn != null) fn(aw, fbd);
					aw.Done();
					}).Commit();
				else {
					// Here the Facebook session is already active, so fn gets AsyncAw instead of a
					// fresh Await.
					UserInstance.LastUserId = UserInstance.UserData.id;
					Ping("StartFbSession", string.Format("{0}, converted from {1}", FbApi.FbData.name, UserInstance.LastUserId));
					if (fn != null) fn(Awaiter.Await.AsyncAw, FbApi.FbData);
					}
				}
			else {
				Ping("StartGuestSession");
				FailSession();
				if (fn != null) fn(Awaiter.Await.AsyncAw, null);
				}
			}//StartFbSession
		}//PnxSession
}
