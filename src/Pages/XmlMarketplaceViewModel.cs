/*
 * Deserializes a marketplace file, meaning its name and template list, and filters the templates
 * for display by filter text, category and action status. Changing the filter text, the category
 * index or the action index raises a change of FilteredTemplates. FilteredTemplates is rebuilt
 * from the current Templates list on every read. Categories and FilteredTemplates both read
 * through Templates.
 */
namespace LormeRia.Pages
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using Utilities;

    /// <summary>
    /// Root of a marketplace file: its name and the templates it offers. The page shows the
    /// templates that match the filter text, the chosen category and the chosen action.
    /// </summary>
    [XmlRoot(ElementName = "marketplace")]
    public class XmlMarketplaceViewModel : PropertyChangedNotifier
    {
        private MarketplaceTemplates _templates;

        private int _categoryDropdownIndex;

        private int _actionDropdownIndex;

        [XmlElement(ElementName = "metadata")]
        public MarketplaceMetadata Metadata { get; set; }

        [XmlElement(ElementName = "templates")]
        public MarketplaceTemplates Templates
        {
            get
            {
                return this._templates;
            }

            set
            {
                this._templates = value;
                // A new filter text changes the shown templates.
                this._templates.PropertyChanged += (sender, e) => this.RaisePropertyChanged("FilteredTemplates");
                // Both are raised because the whole list, and with it every filter result, has
                // changed.
                this.RaisePropertyChanged("Templates");
                this.RaisePropertyChanged("FilteredTemplates");
            }
        }

        /// <summary>
        /// "All" first, then each category in first-seen order.
        /// </summary>
        [XmlIgnore]
        public List<string> Categories
        {
            get
            {
                // Example: templates with categories A, B, A give All, A, B. The list is built
                // anew on each read, so its indices line up with CategoryDropdownIndex.
                return new[] { "All" }.Concat(this.Templates.Template.Select(x => x.Category).Distinct()).ToList();
            }
        }

        [XmlIgnore]
        public int CategoryDropdownIndex
        {
            get
            {
                return this._categoryDropdownIndex;
            }

            set
            {
                this._categoryDropdownIndex = value;
                this.RaisePropertyChanged("CategoryDropdownIndex");
                this.RaisePropertyChanged("FilteredTemplates");
            }
        }

        /// <summary>
        /// Index into MarketplaceXMLViewerPageViewModel.Actions: All, Updates Only, Downloads Only,
        /// Updates and Downloads.
        /// </summary>
        [XmlIgnore]
        public int ActionDropdownIndex
        {
            get
            {
                return this._actionDropdownIndex;
            }

            set
            {
                this._actionDropdownIndex = value;
                this.RaisePropertyChanged("ActionDropdownIndex");
                this.RaisePropertyChanged("FilteredTemplates");
            }
        }

        [XmlIgnore]
        public List<MarketplaceTemplateViewModel> FilteredTemplates
        {
            get
            {
                // Null filter text counts as empty, and every name contains the empty string, so
                // all templates pass the text test. Both sides are lowered, so filter "dIS"
                // matches "Disk".
                string filter = (this.Templates.FilterString ?? string.Empty).ToLower();
                // Index 0 is All and gives no category filter. An index past the end also yields
                // null from ElementAtOrDefault, which likewise lets every category through.
                // Example: with All, A, B, index 2 picks B.
                string category = this.CategoryDropdownIndex > 0 ? this.Categories.ElementAtOrDefault(this.CategoryDropdownIndex) : null;
                return this.Templates.Template
                    .Where(x => x.DisplayName.ToLower().Contains(filter))
                    .Where(x => category == null || x.Category == category)
                    .Where(x => this.MatchesAction(x.ActionStatus))
                    .ToList();
            }
        }

        private bool MatchesAction(ActionStatusEnum status)
        {
            // Index 0 and any index outside 1 to 3 fall to default and show every status.
            switch (this.ActionDropdownIndex)
            {
                case 1:
                    return status == ActionStatusEnum.UPDATEAVAILABLE;
                case 2:
                    return status == ActionStatusEnum.DOWNLOADAVAILABLE;
                case 3:
                    return status == ActionStatusEnum.UPDATEAVAILABLE || status == ActionStatusEnum.DOWNLOADAVAILABLE;
                default:
                    return true;
            }
        }
    }

    public class MarketplaceMetadata
    {
        [XmlElement(ElementName = "name")]
        public string MarketplaceName { get; set; }
    }

    /// <summary>
    /// The template list plus the filter text typed on the page. The text is XmlIgnore, so it is
    /// never read from or written to the file.
    /// </summary>
    public class MarketplaceTemplates : PropertyChangedNotifier
    {
        private string _filterString;

        /// <summary>
        /// Starts as an empty list, so a new object never holds null here.
        /// </summary>
        [XmlElement(ElementName = "template")]
        public List<MarketplaceTemplateViewModel> Template { get; set; } = new List<MarketplaceTemplateViewModel>();

        [XmlIgnore]
        public string FilterString
        {
            get
            {
                return this._filterString;
            }

            set
            {
                // The owning XmlMarketplaceViewModel listens for this event to refresh
                // FilteredTemplates.
                this._filterString = value;
                this.RaisePropertyChanged("FilterString");
            }
        }
    }
}
