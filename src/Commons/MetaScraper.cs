using System;
using HtmlAgilityPack;

namespace Messenger.Commons
{
    /// <summary>
    /// What a link preview shows for a page.
    /// </summary>
    public class MetaInformation
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }

        /// <summary>
        /// True when there is a title or a description to show.
        /// </summary>
        public bool HasData
        {
            get { return !string.IsNullOrWhiteSpace(Title) || !string.IsNullOrWhiteSpace(Description); }
        }
    }

    public static class MetaScraper
    {
        /// <summary>
        /// Downloads the page and reads og:title (else the title element), og:description (else
        /// meta description) and og:image (made absolute against the page address). Returns null
        /// when the page has neither a title nor a description, or when it cannot be loaded (the
        /// error is logged). It blocks while downloading, so call it off the UI thread.
        /// </summary>
        public static MetaInformation GetMetaDataFromUrl(string url)
        {
            try
            {
                HtmlWeb web = new HtmlWeb();
                HtmlDocument document = web.Load(url);

                MetaInformation metaInformation = new MetaInformation { Url = url };
                metaInformation.Title = GetMetaContent(document, "og:title");
                if (string.IsNullOrWhiteSpace(metaInformation.Title))
                {
                    HtmlNode titleNode = document.DocumentNode.SelectSingleNode("//title");
                    metaInformation.Title = titleNode != null ? Clean(titleNode.InnerText) : null;
                }

                metaInformation.Description = GetMetaContent(document, "og:description");
                if (string.IsNullOrWhiteSpace(metaInformation.Description))
                {
                    metaInformation.Description = GetMetaContent(document, "description");
                }

                string image = GetMetaContent(document, "og:image");
                Uri imageUri;
                if (!string.IsNullOrWhiteSpace(image) && Uri.TryCreate(new Uri(url), image, out imageUri))
                {
                    metaInformation.ImageUrl = imageUri.AbsoluteUri;
                }

                return metaInformation.HasData ? metaInformation : null;
            }
            catch (Exception e)
            {
                Logger.Error("[MetaScraper] {0} : {1}", url, e.Message);
                return null;
            }
        }

        /// <summary>
        /// The content of the first meta element whose property or name equals key (case-insensitive).
        /// </summary>
        private static string GetMetaContent(HtmlDocument document, string key)
        {
            var metaNodes = document.DocumentNode.SelectNodes("//meta");
            if (metaNodes == null)
            {
                return null;
            }

            foreach (HtmlNode meta in metaNodes)
            {
                string property = meta.GetAttributeValue("property", null) ?? meta.GetAttributeValue("name", null);
                if (property != null && property.Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return Clean(meta.GetAttributeValue("content", null));
                }
            }

            return null;
        }

        private static string Clean(string text)
        {
            return text == null ? null : HtmlEntity.DeEntitize(text).Trim();
        }
    }
}
