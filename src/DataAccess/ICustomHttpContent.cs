/*
 * Lets an object turn itself into an HttpContent body for sending over HTTP.
 */
using System.Net.Http;

namespace BralaNex.DataAccess
{
	public interface ICustomHttpContent
	{
		HttpContent ToHttpContent();
	}
}
