// Stand-in for the ads wrapper's ad kinds.
public enum eMyAdsTypes {
	INTERSTITIAL
}
