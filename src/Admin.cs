/*
 * Builds an admin page whose controls look up a user, change that user's tile status, manage
 * template images by drag and drop, and gate the protected area behind a password. LookupUser
 * stores the found id in _fbid, and ChangeStatus needs that id, so a successful lookup must come
 * first. The admin password goes through session storage under AdminPasswordKey: SlurpPassword
 * syncs it with the #password field, and AuthAdmin and ChangeStatus send it to the PHP endpoints
 * under Dirt.AppUrl. Template drops upload an image and trash drops delete one, and both then
 * redraw the template list.
 */
using System;
using System.Serialization;
using Awaiter;
using ThemeChain;
using jQueryApi;
using Nsb;
using Nsb.Classes;
using PnxDollops;

namespace LanneVan
{
    public static class Admin
    {
        /// <summary>
        /// Session-storage key for the admin password; both server calls read the password from
        /// here, not from the field.
        /// </summary>
        const string AdminPasswordKey = "AdminPassword";

        public static void BuildPage(WpOptions opts)
        {
            // Points ThemeBase at the same application URL that the PHP endpoints below are joined
            // to.
            ThemeBase.AppUri = Dirt.AppUrl;

            // The style text is also its key, so the same style is added only once.
            if ( opts.style != null ) Css.AddStyleOnce( opts.style, opts.style );

            jQuery.Select("#ChangeStatusBtn").Click(ChangeStatus);
            jQuery.Select("#LookUpUserBtn").Click(LookupUser);

            jQuery.Select("#FacebookId").Keydown(e =>
                {
                    // Key code 13 is Enter: the default action is cancelled and the lookup button
                    // is focused and clicked instead.
                    if ( e.Which == 13 )
                    {
                        DomElement.CancelEvent(e);
                        jQuery.Select("#LookUpUserBtn").Focus().Click();
                    }
                });

            // Both drop zones turn light green while something is dragged over them and go back to
            // grey on leave or drop; DropTarget.Listen handles the dropped data itself.
            jQuery.Select("#DropHere, #Trashcan")
                .Bind("dragenter", e => { jQuery.FromElement(e.Target).CSS("background-color", "#DFD"); })
                .Bind("dragleave", e => { jQuery.FromElement(e.Target).CSS("background-color", "#DDD"); })
                .Bind("drop", e => { jQuery.FromElement(e.Target).CSS("background-color", "#DDD"); });
            DropTarget.Listen( jQuery.Select("#DropHere"), DropTemplateImage);
            DropTarget.Listen( jQuery.Select("#Trashcan"), PutInTrash);

            DisplayTemplates();
            // Runs last, after the page is wired; it also attaches the login handler and may
            // reveal the protected area.
            AuthAdmin();
        }

        #region find user

        static void ShowError( string msg )
        {
            // Each call inserts a new paragraph before the lookup button; LookupUser removes it
            // again on its next run.
            jQuery.Select("#LookUpUserBtn").Before(jQuery.FromHtml("<p id='ErrorMsg'/>").Text(msg));
        }

        /// <summary>
        /// Id from the last successful lookup; stays null until a lookup succeeds, and ChangeStatus
        /// refuses to run while it is empty.
        /// </summary>
        static string _fbid;

        static void LookupUser( jQueryEvent e )
        {
            // Clears the user panel, error, dump and _fbid first, so a failed lookup cannot leave
            // an earlier user selected for ChangeStatus.
            jQuery.Select("#ChangeUser").Hide();
            jQuery.Select("#ErrorMsg").Remove();
            jQuery.Select("#Dump").Html("");
            _fbid = null;
            
            var fbid = jQuery.Select("#FacebookId").GetValue().Trim();
            // Accepts ids typed with a service prefix: "FB12345" becomes "12345" and is written
            // back to the field.
            if ( fbid.StartsWith("FB") ) 
            {
                fbid = fbid.Substr("FB".Length);
                jQuery.Select("#FacebookId").Value(fbid);
            }
            
            // Starts as an empty object, so the later merge into the user record always has a
            // source.
            FbDataResult dr = (FbDataResult)Script.Literal("{}");

            new Await()
                .AddAw(FbApi.GetDataAw, fbid)
                .HandleDl( "Record doesn't exist", Await.IgnoreAw )
                .AddDx(aw =>
                    {
                        dr = (FbDataResult)aw.Result;
                        // On an error in the returned data, the message is shown and the chain is
                        // aborted, so no user record is fetched.
                        if ( dr.error != null )
                        {
                            ShowError( dr.error.message );
                            aw.Abort();
                            return;
                        }
                        _fbid = dr.id;

                        jQuery.Select("#ShowUser").Empty()
                            .Append( jQuery.FromHtml("<a target='_blank'/>") .Attribute("href", Uri.Join("http://www.facebook.com", dr.id))
                                .Append( jQuery.FromHtml("<img/>").Attribute("src", FbApi.PictureUrl(fbid)) ).Append("&nbsp;").Append( jQuery.FromHtml("<span/>").Text(dr.name) ) );
                        jQuery.Select("#ChangeUser").Show();
                        jQuery.Select("#Dump").Html(dr.PrettyJson());
                    })
                .HandleDl( "Ajax Load Error", Await.AbortAw )
                .AddDl(aw => PnxUser.GetUserByIdAw(aw, PnxUser.CreateServiceId("FB", _fbid)))
                .AddDx(aw =>
                    {
                        var data = (PnxUserData)aw.Result;
                        // With no stored record (no id), the lookup data is merged in, so the dump
                        // still shows who was found.
                        if (data.id == null) jQuery.Extend(data, dr);
                        jQuery.Select("#Dump").Html(data.PrettyJson());
                    })
                .Commit();
        }

        #endregion

        #region edit status
        static void ChangeStatus( jQueryEvent e )
        {
            // A status change needs a looked-up user; otherwise the window only flashes.
            if (String.IsNullOrEmpty(_fbid) )
            {
                Cluster.FlashWindow();
                return;
            }

            var id = PnxUser.CreateServiceId("FB", _fbid);
            var secs = jQuery.Select("#TileStatusSec").GetValue();
            string item;
            int count = -1;
            // Dates are milliseconds since the epoch; by default now, with count -1.
            double date = Date.Now.GetTime();

            // "CustomTile" keeps now and -1, the reset options zero both count and date, and
            // "Lifetime" sets date to 1e14 ms, far in the future.
            switch (secs)
            {
            case "none" : Cluster.FlashWindow(); return;
            case "CustomTile":
                item = secs;
                break;
            case "ResetCustomTile":
                count = 0;
                date = 0;
                item = "CustomTile";
                break;
            case "ResetTileSubscription" :
                count = 0;
                date = 0;
                item = "TileSubscription";
                break;
            case "Lifetime" :
                count = 1;
                date = 100000000000000;
                item = "TileSubscription";
                break;
            default:
                int lifetime = int.Parse(secs);
                // Any other option is a number of seconds: date = now minus a 365.25-day year
                // (31,557,600,000 ms) plus secs*1000, so "2592000" gives now minus 28,965,600,000
                // ms.
                date = (Date.Now.GetTime() - (365.25 * 24 * 60 * 60 * 1000.0)
                    + lifetime * 1000).ParseInt();
                item = "TileSubscription";
                break;
            }

            // Syncs the field and session storage before the password is read from session below.
            SlurpPassword();

            var data = new Dictionary(
                "password", Storage.GetSession(AdminPasswordKey),
                "date", date,
                "id", id,
                "item", item,
                "count", count,
                "status", "Completed",
                "txnId", "Console");

            jQueryAjaxOptions opts = new jQueryAjaxOptions
                {
                    Type = "POST",
                    Url = Uri.Join( Dirt.AppUrl, "UpdateStatus.php" ),
                    DataType = "json",
                    Data = new Dictionary( "Data", Json.Stringify( data ) ),
                    Success = delegate( object result, string textStatus, jQueryXmlHttpRequest request )
                    {
                        // A null reply is treated as an empty object, so it fails the result check
                        // and shows "no message".
                        var dr = (TileAdminResult)result ?? (TileAdminResult)Script.Literal("{}");
                        if ( ! dr.result )
                        {
                            ShowError( dr.msg ?? "no message" );
                            return;
                        }
                        // On success the user is fetched again, so the dump shows the updated
                        // status.
                        new Await()
                            .AddAw( PnxUser.GetUserByIdAw, id )
                            .AddDx( aw => jQuery.Select("#Dump").Html(((PnxUserData)aw.Result).PrettyJson()) )
                            .Commit();
                    }
                };

            jQuery.Ajax( opts );
        }
        #endregion

        #region templates
        static void DisplayTemplates()
        {
            // Deferred, and the container is emptied first, so each refresh redraws the list
            // instead of adding to it.
            DomElement.Defer(()=>{
                TileChooser.DisplayFilesIn( jQuery.Select("#Templates").Empty(),
                    e=> {} );
            });
        }

        static void DropTemplateImage( DropResult dr )
        {
            // Each drop gets a fresh generated name with a .jpg extension in the templates folder.
            var filename = Formulas.NewId + ".jpg";
            var url = Uri.Join("../images/templates", filename);

            // Steps run in order: turn the dropped item into image data, upload it to the url,
            // then redraw the list.
            new Await()
                .AddAw(ImageMagic.DropImgDataizeAw, dr)
                .AddAw(ImageMagic.UploadDataImgAw, url)
                .AddFn(DisplayTemplates)
                .Commit();
        }

        static void PutInTrash( DropResult dr )
        {
            // Only the last segment of the dropped item's URL is used as the file name to delete
            // from the templates folder.
            var end = Uri.End(dr.url);
            new Await()
                .AddAw(FileBlobBase.DeleteItemAw, "../images/templates", end)
                .AddFn(DisplayTemplates)
                .Commit();
        }
        #endregion

        #region authorize
        /// <summary>
        /// A typed password always wins and is saved to session; a blank field is refilled from
        /// session instead.
        /// </summary>
        static void SlurpPassword()
        {
            var val = jQuery.Select("#password").GetValue().Trim();
            if ( String.IsNullOrEmpty(val) ) jQuery.Select("#password").Value( (string)Storage.GetSession(AdminPasswordKey) );
            else Storage.SetSession( AdminPasswordKey, val );
        }

        static void AuthAdmin()
        {
            var login = jQuery.Select("#Login");
            // The "cfg" data flag ensures the login click handler is attached only once, since
            // every click calls AuthAdmin again.
            if ( ! (bool)login.GetDataValue("cfg") )
            {
                login.Data("cfg", true);
                login.Click( e=> AuthAdmin() );
            }

            SlurpPassword();
            // With no password typed or stored, nothing is sent and the page is left as it is.
            if (String.IsNullOrEmpty((string)Storage.GetSession(AdminPasswordKey))) return;

            jQuery.Ajax( new jQueryAjaxOptions
                { 
                    Url = Uri.Join( Dirt.AppUrl, "AuthAdmin.php" ),
                    Data = FileBlobBase.PhpData( new Dictionary( "password", Storage.GetSession(AdminPasswordKey)) ),
                    DataType = "json",
                    Success = delegate( object data, string textStatus, jQueryXmlHttpRequest request )
                    {
                        var dr = (TileAdminResult)data;
                        // A null reply or a false result shows a popup message, shows the login
                        // area and hides the protected area.
                        if ( data == null || ! dr.result )
                        {
                            Pop.Ok(data == null ? "no message" : dr.msg);
                            jQuery.Select("#LoginArea").Show();
                            jQuery.Select("#Protected").Hide();
                            return;
                        }

                        jQuery.Select("#LoginArea").Hide();
                        jQuery.Select("#Protected").Show();
                    }
                } );
        }
        #endregion
    }

    /// <summary>
    /// Shape of the JSON replies from the admin endpoints: a success flag and an optional message.
    /// </summary>
    public abstract class TileAdminResult
    {
        public bool result;
        public string msg;
    }
}
