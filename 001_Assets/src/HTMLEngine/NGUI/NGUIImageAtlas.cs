using XML_containers;

namespace HTMLEngine.NGUI
{
	/// <summary>
	/// The project's addition to NGUIImage: an image of a page is drawn from the atlas its
	/// container packed the page's images into.
	/// </summary>
	internal static class NGUIImageAtlas
	{
		/// <summary>
		/// Returns null, leaving the image to be drawn as a texture, when no atlas of the container
		/// holds it.
		/// </summary>
		internal static UIAtlas SetUpImageForAtlas(this NGUIImage image, CXML_Container container)
		{
			UIAtlas atlas = container.GetAtlasForStrite(image.SpriteName);
			image.Atlas = atlas;
			return atlas;
		}
	}
}
