using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PelnoTra.Converters;
using Xamarin.Forms;

namespace PelnoTra.Models
{
    /// <summary>
    /// One option of a picker, slider or radio list: the number it stands for, the text shown and
    /// the text stored as the answer.
    /// </summary>
    public class NotchValue : PropertyChangedModel
    {
        private int _intValue;
        [JsonProperty("IntValue")]
        public int IntValue
        {
            get { return _intValue; }
            set { SetProperty(ref _intValue, value, nameof(IntValue)); }
        }

        private string _displayValue;
        [JsonProperty("DisplayValue")]
        public string DisplayValue
        {
            get { return _displayValue; }
            set { SetProperty(ref _displayValue, value, nameof(DisplayValue)); }
        }

        private string _returnValue;
        [JsonProperty("ReturnValue")]
        public string ReturnValue
        {
            get { return _returnValue; }
            set { SetProperty(ref _returnValue, value, nameof(ReturnValue)); }
        }

        private Color? _color;
        [JsonProperty("Color")]
        [JsonConverter(typeof(HexColorJsonConverter))]
        public Color? Color
        {
            get { return _color; }
            set { SetProperty(ref _color, value, nameof(Color)); }
        }

        /// <summary>
        /// The option as a chosen value of a multi-value answer; the stored text is ReturnValue,
        /// or DisplayValue when there is none.
        /// </summary>
        public MultiValueModel GetMultiValueModel()
        {
            return new MultiValueModel { IntValue = IntValue, StringValue = ReturnValue ?? DisplayValue };
        }

        /// <summary>
        /// The list with the current selection in it: when id has a value that no option has, an
        /// option for it is added at the end, named by name. The given list is not changed.
        /// </summary>
        public static List<NotchValue> GetListWithDefault(List<NotchValue> list, long? id, string name)
        {
            var result = list == null ? new List<NotchValue>() : new List<NotchValue>(list);

            if (id.HasValue && !result.Any(n => n != null && n.IntValue == id.Value))
            {
                result.Add(new NotchValue { IntValue = (int)id.Value, DisplayValue = name, ReturnValue = name });
            }

            return result;
        }
    }
}
