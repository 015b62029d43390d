using Newtonsoft.Json;

namespace PelnoTra.Models
{
    /// <summary>
    /// Where the user is in the server-driven navigation: the page URL, whether the last reply was
    /// a redirect, the page's entities or form, and the customer and equipment picked on the way.
    /// </summary>
    public class NavigationStateModel
    {
        [JsonProperty("URL")]
        public string URL { get; set; }

        [JsonProperty("IsRedirect")]
        public bool IsRedirect { get; set; }

        [JsonProperty("DynamicPageEntity")]
        public DynamicPageEntity DynamicPageEntity { get; set; }

        [JsonProperty("Form")]
        public Form Form { get; set; }

        [JsonProperty("UserCustomer")]
        public UserCustomer UserCustomer { get; set; }

        [JsonProperty("Equipment")]
        public Equipment Equipment { get; set; }

        /// <summary>
        /// The state after the page reply model, reached from state (which may be null). The
        /// customer and equipment of the reply replace those carried so far; the page's
        /// entities and form are the reply's own. A redirect sets IsRedirect and the URL to go to.
        /// Returns null, to stop, for a missing reply or one with an error. state is not changed.
        /// </summary>
        public static NavigationStateModel UpdateState(UniversalModel model, NavigationStateModel state)
        {
            if (model == null || model.Error != null)
            {
                return null;
            }

            var newState = new NavigationStateModel
            {
                URL = state?.URL,
                IsRedirect = false,
                DynamicPageEntity = model.AllPageEntities,
                Form = model.Form,
                UserCustomer = model.UserCustomer ?? state?.UserCustomer,
                Equipment = model.Equipment ?? state?.Equipment,
            };

            if (!string.IsNullOrWhiteSpace(model.Redirect))
            {
                newState.IsRedirect = true;
                newState.URL = model.Redirect;
            }
            else if (!string.IsNullOrWhiteSpace(model.AllPageEntities?.URL))
            {
                newState.URL = model.AllPageEntities.URL;
            }

            return newState;
        }
    }
}
