using UnityEngine;

/// <summary>
/// Development aid of the dress-up viewer: holds the controller and the mob templates so the
/// viewer's model choices can be traced to the files they need.
/// </summary>
internal class DependancyTools : MonoBehaviour
{
	private CController m_controller;
	private CMobTemplateManager m_mobTemplateManager;

	internal void Init(CController controller, CMobTemplateManager mobTemplateManager)
	{
		m_controller = controller;
		m_mobTemplateManager = mobTemplateManager;
	}
}
