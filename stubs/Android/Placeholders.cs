// Namespaces of Mono.Android that the app's files name in a using, with the member it can reach.
namespace Android.Database
{
	public interface ICursor
	{
	}
}

namespace Android.Webkit
{
	public class MimeTypeMap
	{
	}
}
