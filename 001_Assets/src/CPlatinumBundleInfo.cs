/// <summary>
/// A platinum bundle sold in the item shop: the server's bundle id, the store's product id, the
/// shop text and the price the store quotes.
/// </summary>
internal class CPlatinumBundleInfo
{
	private readonly int m_bundleID;
	private readonly string m_bundleIdentifier;
	private readonly string m_bundleText;
	private string m_price;

	internal CPlatinumBundleInfo(int bundleID, string bundleIdentifier, string bundleText, string price)
	{
		m_bundleID = bundleID;
		m_bundleIdentifier = bundleIdentifier;
		m_bundleText = bundleText;
		m_price = price;
	}

	internal int GetBundleID()
	{
		return m_bundleID;
	}

	internal string GetBundleIdentifier()
	{
		return m_bundleIdentifier;
	}

	internal string GetBundleText()
	{
		return m_bundleText;
	}

	internal string GetPrice()
	{
		return m_price;
	}

	internal void SetPrice(string price)
	{
		m_price = price;
	}
}
