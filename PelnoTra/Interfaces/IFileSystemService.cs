/*
 * Declares one operation that opens a file given as a string.
 */
namespace PelnoTra.Interfaces
{
    public interface IFileSystemService
    {
        void OpenFile(string fileToOpen);
    }
}
