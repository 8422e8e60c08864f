/*
 * Downloads an RSS feed and turns each item into a FeedItem, including a picture link cut out of
 * the item's description. GetFeedItems does all the work synchronously. When it finishes, whether
 * or not reading succeeded, it sets the shared static ReadFinish flag that other code can poll.
 * Any failure ends reading and returns the items parsed so far.
 */
using System.Xml;
using System.Net;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;

namespace AlvaVel.Helpers
{
    /// <summary>
    /// Data holder for one feed entry. Properties stay null when the item lacks the matching
    /// element, except Content and PictureLink, which GetFeedItems always sets.
    /// </summary>
    public class FeedItem
    {

        public FeedItem()
        {
        }

        public string Title { get; set; }
        public string Link { get; set; }
        public string PictureLink { get; set; }
        public DateTime PubDate { get; set; }
        public string Creator { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public string Content { get; set; }
    }

    static class FeedService
    {
        /// <summary>
        /// Static, so every caller shares it. It is set to true after each read and never set back
        /// to false here.
        /// </summary>
        private static bool v_ReadFinish;

        public static bool ReadFinish
        {
            get { return v_ReadFinish; }
            set { v_ReadFinish = value; }
        }






        internal static List<FeedItem> GetFeedItems(string url)
        {
            List<FeedItem> items = new List<FeedItem>();

            try
            {

                WebRequest req = WebRequest.Create(url);
                // The timeout is in milliseconds, so the request gives up after 10 seconds.
                req.Timeout = 10000;
                using Stream stream = req.GetResponse().GetResponseStream(); //Hier kann es zum Absturz kommen
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading fetches no external DTDs or entities referenced by the
                // feed.
                doc.XmlResolver = null;
                doc.Load(stream);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                // A feed that does not declare the dc or content prefix maps it to no namespace, so
                // its items are still read, dc:creator and content:encoded as unprefixed elements.
                nsmgr.AddNamespace("dc", doc.DocumentElement.GetNamespaceOfPrefix("dc"));
                nsmgr.AddNamespace("content", doc.DocumentElement.GetNamespaceOfPrefix("content"));


                // Only items under a root rss element with a channel child are read; any other
                // feed layout yields an empty list.
                XmlNodeList nodes = doc.SelectNodes("rss/channel/item");

                for (int i = 0; i < nodes.Count; i++)
                {
                    FeedItem item = new FeedItem();

                    if (nodes[i].SelectSingleNode("title") != null)
                    {
                        item.Title = nodes[i].SelectSingleNode("title").InnerText;
                    }
                    if (nodes[i].SelectSingleNode("link") != null)
                    {
                        item.Link = nodes[i].SelectSingleNode("link").InnerText;
                    }
                    if (nodes[i].SelectSingleNode("pubDate") != null)
                    {
                        // Parsed with the invariant culture, as feeds write their dates in English
                        // whatever the device's language; a date it cannot read throws, and the
                        // catch stops the loop so later items are lost.
                        item.PubDate = Convert.ToDateTime(nodes[i].SelectSingleNode("pubDate").InnerText, CultureInfo.InvariantCulture);
                    }
                    if (nodes[i].SelectSingleNode("dc:creator", nsmgr) != null)
                    {
                        item.Creator = nodes[i].SelectSingleNode("dc:creator", nsmgr).InnerText;
                    }
                    if (nodes[i].SelectSingleNode("category") != null)
                    {
                        item.Category = nodes[i].SelectSingleNode("category").InnerText;
                    }
                    if (nodes[i].SelectSingleNode("description") != null)
                    {
                        item.Description = nodes[i].SelectSingleNode("description").InnerText;
                    }
                    if (nodes[i].SelectSingleNode("content:encoded", nsmgr) != null)
                    {
                        item.Content = nodes[i].SelectSingleNode("content:encoded", nsmgr).InnerText;
                    }
                    else
                    {
                        // Without content:encoded the description doubles as content, and an item
                        // with neither gets an empty string.
                        item.Content = item.Description ?? "";
                    }

                    // A missing description is read as empty text, so the item gets the placeholder
                    // picture.
                    string WholeText = item.Description ?? "";
                    int startIndex = 0;
                    string http = "http";
                    string PictureExtension = "";
                    string TextFinal = "";
                    string pictureLink = "";
                    bool isCapital = false;

                    //suche die Bild-Extension heraus
                    if (WholeText.Contains(".jpg"))
                    {
                        PictureExtension = ".jpg";
                    }
                    // The checks run in a fixed order and a later hit overwrites an earlier one,
                    // so a description containing both ".jpg" and ".png" uses ".png". isCapital
                    // records that an uppercase form was seen.
                    if (WholeText.Contains(".JPG"))
                    {
                        PictureExtension = ".JPG";
                        isCapital = true;
                    }
                    if (WholeText.Contains(".png"))
                    {
                        PictureExtension = ".png";
                    }
                    if (WholeText.Contains(".PNG"))
                    {
                        PictureExtension = ".PNG";
                        isCapital = true;
                    }



                    //Suche den Namen und die Extension des Bilder dier nund setze es zum Link zusammen
                    if (PictureExtension.Length > 0)
                    {
                        // Every extension is four characters long, so startIndex points just past
                        // the first occurrence found from index 1 onwards.
                        startIndex = WholeText.IndexOf(PictureExtension, 1) + 4;

                        TextFinal = WholeText.Substring(0, startIndex);

                        int urlStart = startIndex - 1;

                        string imageUrl = "";
                        do
                        {
                            imageUrl = TextFinal.Substring(urlStart, (startIndex - urlStart)).Trim();
                            urlStart--;
                        }
                        while (!imageUrl.Contains(http) && urlStart >= 0);

                        // Uppercase extensions in the found link are lowered before the link is
                        // stored.
                        if (isCapital)
                        {
                            if (imageUrl.Contains(".JPG"))
                            {
                                imageUrl = Regex.Replace(imageUrl, ".JPG", ".jpg");
                            }

                            if (imageUrl.Contains(".PNG"))
                            {
                                imageUrl = Regex.Replace(imageUrl, ".PNG", ".png");
                            }

                            isCapital = false;
                        }


                        pictureLink = imageUrl;
                    }
                    else
                    {
                        // Items with no recognised picture extension get a fixed placeholder image
                        // link.
                        pictureLink = "https://www.newsportal.example/images/NoPicture.png";
                    }
                    item.PictureLink = pictureLink;
                    items.Add(item);
                }
            }
            catch (Exception ex)
            {


            }

            // Reached after both success and failure, since the catch above swallows every
            // exception.
            ReadFinish = true;
            return items;
        }
    }
}
