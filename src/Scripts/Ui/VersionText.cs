/*
 * When the object wakes, shows the client version and the server environment as two lines on the
 * attached Text component.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionText : MonoBehaviour
{
	private Text m_versionText;

	private void Awake ()
	{
		m_versionText = GetComponent <Text>();
		string versionText = "Version: " + DIContainerConfiguration.ClientVersionNumber();
		versionText += "\nServer: " + DIContainerConfiguration.GetServerEnvironment();
		m_versionText.text = versionText;
	}
}
