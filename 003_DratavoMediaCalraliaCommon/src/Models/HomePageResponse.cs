/*
 * Data shapes that Json.NET fills for the home screen and that HomeCache saves back as JSON. They
 * hold the header texts with two image URLs (ImageURL and ImageLandURL), an upsell banner, two
 * link lists and two drawer sections. Nothing is validated, so any member the JSON leaves out
 * stays null.
 */
using System.Collections.Generic;

namespace Dratavo.Media.Calralia.Common.Models
{
    /// <summary>
    /// The app's home screen and drawer, from the game's appconfig.json.
    /// </summary>
    public class HomePageResponse
    {
        public string TitleText { get; set; }
        public string BodyText { get; set; }
        public string ImageURL { get; set; }
        public string ImageLandURL { get; set; }
        public Upsell Upsell { get; set; }
        public List<Link> PopularLinks { get; set; }
        public List<Link> OtherLinks { get; set; }
        public SideBar SideBar { get; set; }
        public SideBar CalraliaSideBar { get; set; }
    }

    public class Upsell
    {
        public string ImageURL { get; set; }
        public string LinkURL { get; set; }
    }

    public class SideBar
    {
        public string SidebarTitle { get; set; }
        public List<Link> SidebarLinks { get; set; }
    }

    /// <summary>
    /// The one link shape shared by both link lists and every drawer section.
    /// </summary>
    public class Link
    {
        public string Title { get; set; }
        public string ImageURL { get; set; }
        public string LinkURL { get; set; }
    }
}
