/*
 * Keeps the current user's record, whose id is a two-letter service prefix plus a service-specific
 * id, with "GU" for guests. The constructor registers the static UserInstance and starts as a
 * guest with a new id. Loads and saves run as Awaiter chains against blob storage: users under
 * "db/users", purchases under "db/purchases". Guest ids skip both. HasData throws until
 * GetUserDataAw has been called.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using jQueryApi;
using ThemeChain;

namespace LanneVan
{
	public class 
	PnxUser : Trunk
	{
		public const string GuestId  = "GU1";

		public static PnxUser UserInstance;
		public  PnxUserData UserData = new PnxUserData {};

		bool _triedUserData;
		public string LastUserId;

		/// <summary>
		/// Drops the two-character prefix; a null id gives "".
		/// </summary>
		public string ServiceId    => (UserData.id??"").Substr(2);
		public string ServiceType  => GetServiceType(UserData.id);
		public bool   HasData      => _triedUserData? UserData.id != null: throw new Exception("Out Of Sequence");

		public PnxUser() {
			UserInstance = this;
			ThemeBase.AppUri = Nsb.Dirt.AppUrl;
			SetServiceId("GU", Nsb.Classes.Formulas.NewId);
			}

		[AlternateSignature]
		public extern void  GetUserDataAw(Awaiter.Await awp);
		public void  GetUserDataAw(Awaiter.Await awp, string id) {
			id = id ?? UserData.id;
			_triedUserData = true;
			// Guests are never loaded; the parent await completes at once.
			if (GetServiceType(id) == "GU") { awp.Done(); return; }

			new Awaiter.Await().
			    AddAw(GetUserByIdAw, id).
			    AddDx((Awaiter.Await aw) => UserData = (PnxUserData)aw.Result).
			Commit(awp);
			}//GetUserData

		/// <summary>
		/// Reads the user blob, then the purchase blob. Ajax load errors are ignored, so a missing
		/// user yields an empty record rather than a failure.
		/// </summary>
		public static void GetUserByIdAw(Awaiter.Await awp, string id) {
			var ud = new PnxUserData{};

			new Awaiter.Await().
			    HandleDl("Ajax Load Error", Awaiter.Await.IgnoreAw).
			    AddAw(Nsb.Classes.FileBlobBase.GetBlobAw, (Nsb.Classes.BlobTransfer bt) => {
				bt.partitionKey = "db/users";
				bt.rowKey       = id;
				}).
			    AddDx((Awaiter.Await aw) => ud = (PnxUserData)aw.Result ?? ud).
			    AddAw(Nsb.Classes.FileBlobBase.GetBlobAw, (Nsb.Classes.BlobTransfer bt) => {
				bt.partitionKey = "db/purchases";
				bt.rowKey       = id;
				}).
			    AddDx((Awaiter.Await aw) => {
				var pr = (PnxPurchaseRecord)aw.Result;
				// Purchases are attached only when a purchase record exists.
				if (pr != null) ud.purchases = pr.purchases;
				Nsb.Classes.Inform.Debug("UserData {0}", Nsb.Classes.Rx.PrettyJson(ud));
				awp.Result = ud;
				}).
			Commit(awp);
			}

		public void PutUserDataAw(Awaiter.Await awp) {
			// Guests are never saved; save load errors are rethrown to the caller.
			if (ServiceType == "GU") { awp.Done(); return; }

			new Awaiter.Await().
			    AddAw(Nsb.Classes.FileBlobBase.PutBlobAw, UserData, Nsb.Classes.FileBlobBase.NewTransfer(delegate(Nsb.Classes.BlobTransfer bt) {
				bt.partitionKey = "db/users";
				bt.rowKey       = UserData.id;
				})).
			    HandleDl("Ajax Load Error", Awaiter.Await.RethrowAw).
			Commit(awp);
			}

		public void   SetNewUser(string serviceType, string id) {
			// Remembers the previous id before replacing the whole record.
			if (UserData.id != null) LastUserId = UserData.id;
			UserData    = new PnxUserData{};
			UserData.id = CreateServiceId(serviceType, id);
			}

		public PnxUser FillUserData(object ud, string serviceType) {
			// Deep copy, so later edits don't touch the caller's object; the id is then prefixed,
			// e.g. "XY" and "42" give "XY42".
			UserData = (PnxUserData)jQuery.Extend(true, new Dictionary {}, ud);
			SetServiceId(serviceType, ((PnxUserData)ud).id);
			return this;
			}

		public PnxUser MergeUserData(object ud, string serviceType) {
			var uud      = (PnxUserData)jQuery.Extend(true, new Dictionary {}, ud);
			var baseId   = uud.id;         bool userExists = true;

			new Awaiter.Await().
			    AddAw(GetUserDataAw,  CreateServiceId(serviceType, baseId)).
			    HandleDx("Ajax Load Error", (Awaiter.Await e) => userExists = false).
			    AddDx((Awaiter.Await e) => {
				// Stored fields overwrite the incoming ones, and the id is reset to the unprefixed
				// base, so FillUserData prefixes it exactly once.
				if (userExists) jQuery.Extend(true, uud, UserData);
				uud.id = baseId;
				FillUserData(uud, serviceType);
				}).
			    AddAw(PutUserDataAw).
			Commit();

			// Returns before the load, merge and save chain finishes, since Commit has no parent.
			return this;
			}

		public PnxUser SetServiceId(string serviceType, string id) {
			UserData.id = CreateServiceId(serviceType, id);
			return this;
			}

		public static string CreateServiceId(string serviceType, string id) {
			return serviceType+id;
			}

		public static string GetServiceType(string id) {
			// First two characters of the id; a null id is treated as "".
			return (id??"").Substr(0, 2) ?? GuestId.Substr(0, 2);
			}
		}

}
