/*
 * Group of DynamicEntity rows that also carries header data (title, short name, subtitle, add URL
 * and AddCommand) and cache, crawl and search flags. These are plain auto-properties, so changing
 * them raises no notification.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace PelnoTra.Models
{
    public class DynamicEntityGroup : List<DynamicEntity>
    {
        public string Title { get; set; }
        public string ShortName { get; set; }
        public string Subtitle { get; set; }
        public bool IsCachable { get; set; }
        public bool IsCrawlable { get; set; }
        public bool IsSearchable { get; set; }
        public string AddURL { get; set; }
        public Command<string> AddCommand { get; set; }

        public DynamicEntityGroup(string title, string shortName, bool isCachable, bool isCrawlable, bool isSearchable, string addURL)
        {
            Title = title;
            ShortName = shortName;
            IsCachable = isCachable;
            IsCrawlable = isCrawlable;
            IsSearchable = isSearchable;
            AddURL = addURL;
        }

        /// <summary>
        /// Defaults mirror DynamicEntityGroupContainer: cachable on, crawlable and searchable off.
        /// Neither constructor sets Subtitle or AddCommand, which stay null.
        /// </summary>
        public DynamicEntityGroup()
        {
            Title = "";
            ShortName = "";
            IsCachable = true;
            IsCrawlable = false;
            IsSearchable = false;
            AddURL = null;
        }
    }
}
