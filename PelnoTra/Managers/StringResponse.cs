/*
 * Pairs response text with a flag saying whether the cache was updated.
 */
namespace PelnoTra.Managers
{
	public class StringResponse
	{
		public string Response;
		public bool CacheUpdated;

		public StringResponse()
		{

		}
	}
}
