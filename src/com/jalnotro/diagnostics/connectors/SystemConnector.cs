/*
 * Declares an empty connector whose constructor and GatherSystemInfo do nothing.
 */
namespace com.jalnotro.diagnostics.connectors
{
    class SystemConnector
    {
	public SystemConnector()
	{
	}

	private void GatherSystemInfo()
	{
	}
		
    }
}
