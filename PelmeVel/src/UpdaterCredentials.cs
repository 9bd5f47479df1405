using Valraria.Updater;

internal class UpdaterCredentials
{
	private string username;
	private string password;
	private bool preAuthenticate;

	public UpdaterCredentials(string username = null, string password = null, bool preAuthenticate = false)
	{
		SetUsername(username);
		SetPassword(password);
		SetPreAuthenticate(preAuthenticate);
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

	public bool GetPreAuthenticate()
	{
		return preAuthenticate;
	}

	public void SetPreAuthenticate(bool value)
	{
		preAuthenticate = value;
	}

	/// <summary>
	/// Each call builds a new client from the current values, so later changes to the login affect
	/// only clients created afterwards.
	/// </summary>
	public UpdaterWebClient CreateClient()
	{
		return new UpdaterWebClient(GetUsername(), GetPassword(), GetPreAuthenticate());
	}
}
