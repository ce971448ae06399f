// Stand-in for the app-store plugin's IStore: the public information of a product.
public class IStore {
	public class PublicProductInfo {
		public string price;
	}
}
