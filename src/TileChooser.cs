/*
 * Shows template images in a pop-up and sets the tile image to the one clicked. GetImagesAw
 * fetches the templates directory listing and reshapes it into FileEntry records keyed by name.
 * DisplayFilesIn runs that through an awaiter chain, and once it completes FillElement adds a
 * clickable img for each file. PopEv ties these together with the click handler.
 */
namespace LanneVan
{
    using jQueryApi;
    using Nsb;
    using Nsb.Classes;
    using PnxDollops;
    using System;
    using System.Collections.Generic;
    using ThemeChain;

    public class TileChooser : Trunk
    {
        public static void PopEv(jQueryEvent e)
        {
            Ping("DisplayFreeTiles");
            Pop pop = new Pop().Configure(pc =>
            {
                pc.Glass = true;
                pc.Draggable = true;
                pc.Classes = "TileChooserPop";
                pc.Style = @"div.TileChooserPop img {width:80px; margin: 4px; }";
                pc.Msg = @"<p style='text-align:center;margin-bottom:5px;'>Free Backgrounds</p>";
            });


            DisplayFilesIn(pop.Element, e2 =>
            {
                // Only the end of the clicked src is kept, then rejoined under the plugin's
                // templates path.
                var src = Uri.End(jQuery.FromElement(e2.Target).GetAttribute("src"));
                Ping("SelectFreeTile", src);
                ImgManager.TileImg.Src = Uri.Join(Dirt.PluginUrl, "images/templates", src);

            });
        }


        public static void DisplayFilesIn(jQueryObject el, jQueryEventHandler fn)
        {

            // Steps run in order: GetImagesAw puts the file dictionary in the awaiter's result
            // before the AddDx step reads it.
            new Awaiter.Await()

                // Get the template images
                .AddAw(GetImagesAw)

                .AddDx(aw =>
                {
                    // Catch the image descriptions for rendering
                    var files = (Dictionary<string, FileEntry>)aw.Result;

                    // Render the image icons
                    FillElement(el, files, fn);
                })

                .Commit();
        }

        /// <summary>
        /// Directories are skipped; each file gets an img bound to fn.
        /// </summary>
        private static void FillElement(jQueryObject el, Dictionary<string, FileEntry> files, jQueryEventHandler fn)
        {
            foreach (var entry in files)
            {
                if (!entry.Value.isDir)
                {
                    jQuery.FromHtml("<img/>")
                        .AppendTo(el)
                        .Attribute("src", entry.Value.url)
                        .Click(fn);
                }
            }
        }

        /// <summary>
        /// Its AddDx step replaces the raw DirMap result with the dictionary, and Commit(awp) hands
        /// that result on to the caller's awaiter.
        /// </summary>
        public static void GetImagesAw(Awaiter.Await awp)
        {
            ThemeBase.AppUri = Dirt.AppUrl;
            var aw = new Awaiter.Await();

            // Lists '../images/templates'; the result is read as a DirMap.
            aw.AddAw(FileBlobBase.GetDirAw, "../images/templates", true);

            aw.AddDx(aw2 =>
            {
                var result = (DirMap)aw2.Result;

                // Create an outer dictionary of file entries
                var files = new Dictionary<string, FileEntry>();


                // Dress up dirs as file entries
                foreach (string file in result.dirs)
                {
                    // Directories are keyed by name too, so a file with the same name as a
                    // directory replaces its entry.
                    files[file] = new FileEntry();
                    files[file].isDir = true;
                    files[file].path = file;
                }

                // Process each of the files, with parallel list of sizes 
                var i = 0;
                // sizes and imgsizes run parallel to files and are indexed by i.
                foreach (string file in result.files)
                {
                    files[file] = new FileEntry();
                    files[file].isDir = false;

                    // The full file
                    files[file].path = Uri.Join(result.dirpath, file);
                    files[file].url = Uri.Join(Dirt.PluginUrl, "images/templates", file);
                    files[file].size = result.sizes[i];

                    if (result.imgsizes != null)
                    {
                        // Sizes are 'WxH' strings: '640x480' gives width 640 and height 480.
                        string[] wxh = result.imgsizes[i].Split("x");
                        files[file].width = wxh[0].ParseInt();
                        files[file].height = wxh[1].ParseInt();

                    }
                    i++;
                }
                aw2.Result = files;

            });
            aw.Commit(awp);
        }
    }

    /// <summary>
    /// One listing entry; url, size, width and height are set for files only.
    /// </summary>
    public sealed class FileEntry
    {
        public int height;
        public bool isDir;
        public string path;
        public int size;
        public string url;
        public int width;
    }
}
