/// <summary>
/// Simple class to represent VirtualGoodInfo
/// </summary>
public class VirtualGoodInfo {

	/// <summary>
	/// The setters are private, so the values are fixed once the object is constructed.
	/// </summary>
	public string ProductId { get; private set; }

	public string Title { get; private set; }

	public string Description { get; private set; }

	public string FormattedPrice { get; private set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="VirtualGoodInfo"/> class.
	/// </summary>
	/// <param name="productId">Either a product purchase Id, or product gift Id.</param>
	/// <param name="title">Title.</param>
	/// <param name="description">Description.</param>
	/// <param name="formattedPrice">Formatted price.</param>
	public VirtualGoodInfo( string productId, string title, string description, string formattedPrice )
	{
        ProductId = productId;
		Title = title;
		Description = description;
		FormattedPrice = formattedPrice;
	}

	/// <summary>
	/// Meant for logs. string.Format writes a null argument as empty text, so missing fields print
	/// blank.
	/// </summary>
	public override string ToString () {
		return string.Format ("<VirtualGoodInfo> ProductId: {0} Title: {1} Description: {2} Price: {3}", ProductId, Title, Description, FormattedPrice);
	}

}
