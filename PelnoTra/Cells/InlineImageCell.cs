/*
 * Same image cell, but with a white background instead of transparent.
 */
using Xamarin.Forms;

namespace PelnoTra.Cells
{
    public class InlineImageCell : ImageCell
    {
        public InlineImageCell() : base()
        {
            BackgroundColor = Color.White;
        }
    }
}
