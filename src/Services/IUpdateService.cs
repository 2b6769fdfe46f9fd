/*
 * Declares a service exposing publish information through its read-only Info property.
 */
using Obritix.MAXState.Publish;

namespace Obritix.MAXState.Services
{
	public interface IUpdateService
	{
		PublishInfo Info { get; }
	}
}
