/*
 * Maps a task priority to a display color: 5, 4, 3 and 2 each get their own hex color, while null
 * and every other number, such as 1, 0 or 6, fall back to #FF0000.
 */
using Xamarin.Forms;

namespace PelnoTra.Models
{
    public static class TaskColors
    {
        public static Color GetColor(int? priority)
        {
            if (priority.HasValue)
            {
				switch (priority.Value)
				{
					case 5:
						return Color.FromHex("#FFCA00");
					case 4:
						return Color.FromHex("#FCA525");
					case 3:
						return Color.FromHex("#FF7900");
                    case 2:
                        return Color.FromHex("#FC4718");
                    default:
                        return Color.FromHex("#FF0000");
				}
			}

			return Color.FromHex("#FF0000");
        }
    }
}
