/*
 * Declares image operations on raw byte arrays: orientation removal, resizing, cropping and
 * reading dimensions as an int pair.
 */
using System;

namespace PelnoTra.Interfaces
{
    public interface IImageService
    {
        byte[] RemoveImageOrientation(string _path, byte[] imageData);
        byte[] ResizeTheImage(byte[] imageData, float width, float height);
        Tuple<int,int> ImageDimensions(byte[] imageData);
        byte[] CropWhiteSpace(byte[] data);
    }
}
