// A command that opens or closes one panel.
public class OpenCloseUICmd
{
	private bool m_open;
	private UIType m_type;

	public OpenCloseUICmd(bool open, UIType type)
	{
		m_open = open;
		m_type = type;
	}

	public void Do()
	{
		if (m_open)
			UnitySingleton<UIManager>.Instance.ShowUI(m_type);
		else
			UnitySingleton<UIManager>.Instance.HideUI(m_type);
	}
}
