// A row of the LinkUrl table.
public class LinkData
{
	public ushort ID;
	public string Link_URL_1;
	public string Link_URL_2;
	public string Link_URL_FB;
}
