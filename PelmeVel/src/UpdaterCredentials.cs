/*
 * Holds the update-server username, password and proxy flag; CreateClient builds a new
 * UpdaterWebClient from the current values, so setter changes affect only clients created
 * afterwards.
 */
using Valraria.Updater;

internal class UpdaterCredentials
{
	private string username;
	private string password;
	private bool proxyCheck;

	public UpdaterCredentials(string username = null, string password = null, bool proxyCheck = false)
	{
		SetUsername(username);
		SetPassword(password);
		SetProxyCheck(proxyCheck);
	}

	public string GetUsername()
	{
		return username;
	}

	public void SetUsername(string value)
	{
		username = value;
	}

	public string GetPassword()
	{
		return password;
	}

	public void SetPassword(string value)
	{
		password = value;
	}

	public bool GetProxyCheck()
	{
		return proxyCheck;
	}

	public void SetProxyCheck(bool value)
	{
		proxyCheck = value;
	}

	public UpdaterWebClient CreateClient()
	{
		return new UpdaterWebClient(GetUsername(), GetPassword(), GetProxyCheck());
	}
}
