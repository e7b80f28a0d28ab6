/*
 * Builds a fixed, in-memory table of country codes paired with display names taken from the
 * business resource strings, and offers lookups in both directions over it. The static constructor
 * fills the shared list once, before any member of the class is first used. The two lookup methods
 * then walk that same list from the start and return the first entry whose code or name matches,
 * ignoring case. Any caller can get the list through the Countries property, for example to bind
 * it to a control. Since all callers share one list, any change made through that property changes
 * what later lookups find.
 */
using System;
using System.Drawing.Design;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
       	/// <summary>
       	/// Static holder for the country table and its lookups. It keeps no state besides the list,
       	/// and it cannot be instantiated, so every caller in the program sees the same entries.
       	/// </summary>
       	public static class CountryManager
	{
        	/// <summary>
        	/// The one shared table of country entries. The field is readonly, so the reference
        	/// never changes after the static constructor assigns it, but the list itself can still
        	/// be changed by anyone who reads it through Countries. Entry order matters: both
        	/// lookups return the first match, and code bound to the list shows entries in this
        	/// order unless the list is sorted.
        	/// </summary>
        	private static readonly SortableBindingList<CountryInfo> countries;

        	/// <summary>
        	/// Runs once per application domain, before the first access to any member of
        	/// CountryManager, and adds 247 entries in a fixed order. The display names are read
        	/// from the resource properties only at this moment, so the list keeps whatever text
        	/// those properties returned then.
        	/// </summary>
        	static CountryManager()
        	{
            		// The list must be created before any Add call below; the readonly field can
            		// only be assigned here or in its initializer.
            		countries = new SortableBindingList<CountryInfo>();
            		// Placeholder row first, so a bound list shows a neutral choice at the top.
            		// Its code is String.Empty. GetCountryName returns early on an empty code, so
            		// it never returns this "---------" text. GetCountryCode("---------") does
            		// find this row and returns String.Empty, which looks the same to a caller as
            		// a name that was not found.
            		countries.Add(new CountryInfo(String.Empty, "---------"));
            		// The five entries from here through GB are placed ahead of the rest and are
            		// not repeated further down. Moving one of them into the alphabetical block
            		// means removing it here, so that no code appears twice. With a duplicate,
            		// only the first copy would ever be found by either lookup.
            		countries.Add(new CountryInfo("US", BusinessResources.CountryUnitedStates));
            		countries.Add(new CountryInfo("DE", BusinessResources.CountryGermany));
            		countries.Add(new CountryInfo("NL", BusinessResources.CountryNetherlands));
            		countries.Add(new CountryInfo("CA", BusinessResources.CountryCanada));
            		countries.Add(new CountryInfo("GB", BusinessResources.CountryUnitedKingdom));
            		// From here to the end, the entries run in alphabetical order of their
            		// resource property names, for example Nepal, then NetherlandsAntilles, then
            		// NewCaledonia. Adding a new country in its alphabetical place keeps the list
            		// easy to scan. Position only matters for display and for which of two equal
            		// keys a lookup reaches first.
            		countries.Add(new CountryInfo("AF", BusinessResources.CountryAfghanistan));
            		countries.Add(new CountryInfo("AX", BusinessResources.CountryAlandIslands));
            		countries.Add(new CountryInfo("AL", BusinessResources.CountryAlbania));
            		countries.Add(new CountryInfo("DZ", BusinessResources.CountryAlgeria));
            		countries.Add(new CountryInfo("AS", BusinessResources.CountryAmericanSamoa));
            		countries.Add(new CountryInfo("AD", BusinessResources.CountryAndorra));
            		countries.Add(new CountryInfo("AO", BusinessResources.CountryAngola));
            		countries.Add(new CountryInfo("AI", BusinessResources.CountryAnguilla));
            		countries.Add(new CountryInfo("AQ", BusinessResources.CountryAntarctica));
            		countries.Add(new CountryInfo("AG", BusinessResources.CountryAntiguaAndBarbuda));
            		countries.Add(new CountryInfo("AR", BusinessResources.CountryArgentina));
            		countries.Add(new CountryInfo("AM", BusinessResources.CountryArmenia));
            		countries.Add(new CountryInfo("AW", BusinessResources.CountryAruba));
            		countries.Add(new CountryInfo("AU", BusinessResources.CountryAustralia));
            		countries.Add(new CountryInfo("AT", BusinessResources.CountryAustria));
            		countries.Add(new CountryInfo("AZ", BusinessResources.CountryAzerbaijan));
            		countries.Add(new CountryInfo("BS", BusinessResources.CountryBahamas));
            		countries.Add(new CountryInfo("BH", BusinessResources.CountryBahrain));
            		countries.Add(new CountryInfo("BD", BusinessResources.CountryBangladesh));
            		countries.Add(new CountryInfo("BB", BusinessResources.CountryBarbados));
            		countries.Add(new CountryInfo("BY", BusinessResources.CountryBelarus));
            		countries.Add(new CountryInfo("BE", BusinessResources.CountryBelgium));
            		countries.Add(new CountryInfo("BZ", BusinessResources.CountryBelize));
            		countries.Add(new CountryInfo("BJ", BusinessResources.CountryBenin));
            		countries.Add(new CountryInfo("BM", BusinessResources.CountryBermuda));
            		countries.Add(new CountryInfo("BT", BusinessResources.CountryBhutan));
            		countries.Add(new CountryInfo("BO", BusinessResources.CountryBolivia));
            		countries.Add(new CountryInfo("BA", BusinessResources.CountryBosniaAndHerzegovina));
            		countries.Add(new CountryInfo("BW", BusinessResources.CountryBotswana));
            		countries.Add(new CountryInfo("BV", BusinessResources.CountryBouvetIsland));
            		countries.Add(new CountryInfo("BR", BusinessResources.CountryBrazil));
            		countries.Add(new CountryInfo("IO", BusinessResources.CountryBritishIndianOceanTerritory));
            		countries.Add(new CountryInfo("BN", BusinessResources.CountryBruneiDarussalam));
            		countries.Add(new CountryInfo("BG", BusinessResources.CountryBulgaria));
            		countries.Add(new CountryInfo("BF", BusinessResources.CountryBurkinaFaso));
            		countries.Add(new CountryInfo("BI", BusinessResources.CountryBurundi));
            		countries.Add(new CountryInfo("KH", BusinessResources.CountryCambodia));
            		countries.Add(new CountryInfo("CM", BusinessResources.CountryCameroon));
            		countries.Add(new CountryInfo("CV", BusinessResources.CountryCapeVerde));
            		countries.Add(new CountryInfo("KY", BusinessResources.CountryCaymanIslands));
            		countries.Add(new CountryInfo("CF", BusinessResources.CountryCentralAfricanRepublic));
            		countries.Add(new CountryInfo("TD", BusinessResources.CountryChad));
            		countries.Add(new CountryInfo("CL", BusinessResources.CountryChile));
            		countries.Add(new CountryInfo("CN", BusinessResources.CountryChina));
            		countries.Add(new CountryInfo("CX", BusinessResources.CountryChristmasIsland));
            		countries.Add(new CountryInfo("CC", BusinessResources.CountryCocoskeelingIslands));
            		countries.Add(new CountryInfo("CO", BusinessResources.CountryColombia));
            		countries.Add(new CountryInfo("KM", BusinessResources.CountryComoros));
            		countries.Add(new CountryInfo("CG", BusinessResources.CountryCongo));
            		countries.Add(new CountryInfo("CD", BusinessResources.CountryCongoRepublic));
            		countries.Add(new CountryInfo("CK", BusinessResources.CountryCookIslands));
            		countries.Add(new CountryInfo("CR", BusinessResources.CountryCosta_Rica));
            		countries.Add(new CountryInfo("CI", BusinessResources.CountryCoteIvoire));
            		countries.Add(new CountryInfo("HR", BusinessResources.CountryCroatia));
            		countries.Add(new CountryInfo("CU", BusinessResources.CountryCuba));
            		countries.Add(new CountryInfo("CY", BusinessResources.CountryCyprus));
            		countries.Add(new CountryInfo("CZ", BusinessResources.CountryCzechRepublic));
            		countries.Add(new CountryInfo("DK", BusinessResources.CountryDenmark));
            		countries.Add(new CountryInfo("DJ", BusinessResources.CountryDjibouti));
            		countries.Add(new CountryInfo("DM", BusinessResources.CountryDominica));
            		countries.Add(new CountryInfo("DO", BusinessResources.CountryDominicanRepublic));
            		countries.Add(new CountryInfo("EC", BusinessResources.CountryEcuador));
            		countries.Add(new CountryInfo("EG", BusinessResources.CountryEgypt));
            		countries.Add(new CountryInfo("SV", BusinessResources.CountryElSalvador));
            		countries.Add(new CountryInfo("GQ", BusinessResources.CountryEquatorialGuinea));
            		countries.Add(new CountryInfo("ER", BusinessResources.CountryEritrea));
            		countries.Add(new CountryInfo("EE", BusinessResources.CountryEstonia));
            		countries.Add(new CountryInfo("ET", BusinessResources.CountryEthiopia));
            		countries.Add(new CountryInfo("FK", BusinessResources.CountryFalklandIslandsMalvinas));
            		countries.Add(new CountryInfo("FO", BusinessResources.CountryFaroeIslands));
            		countries.Add(new CountryInfo("FJ", BusinessResources.CountryFiji));
            		countries.Add(new CountryInfo("FI", BusinessResources.CountryFinland));
            		countries.Add(new CountryInfo("FR", BusinessResources.CountryFrance));
            		countries.Add(new CountryInfo("GF", BusinessResources.CountryFrenchGuiana));
            		countries.Add(new CountryInfo("PF", BusinessResources.CountryFrenchPolynesia));
            		countries.Add(new CountryInfo("TF", BusinessResources.CountryFrenchSouthernTerritories));
            		countries.Add(new CountryInfo("GA", BusinessResources.CountryGabon));
            		countries.Add(new CountryInfo("GM", BusinessResources.CountryGambia));
            		countries.Add(new CountryInfo("GE", BusinessResources.CountryGeorgia));
            		countries.Add(new CountryInfo("GH", BusinessResources.CountryGhana));
            		countries.Add(new CountryInfo("GI", BusinessResources.CountryGibraltar));
            		countries.Add(new CountryInfo("GR", BusinessResources.CountryGreece));
            		countries.Add(new CountryInfo("GL", BusinessResources.CountryGreenland));
            		countries.Add(new CountryInfo("GD", BusinessResources.CountryGrenada));
            		countries.Add(new CountryInfo("GP", BusinessResources.CountryGuadeloupe));
            		countries.Add(new CountryInfo("GU", BusinessResources.CountryGuam));
            		countries.Add(new CountryInfo("GT", BusinessResources.CountryGuatemala));
            		countries.Add(new CountryInfo("GG", BusinessResources.CountryGuernsey));
            		countries.Add(new CountryInfo("GN", BusinessResources.CountryGuinea));
            		countries.Add(new CountryInfo("GW", BusinessResources.CountryGuineaBissau));
            		countries.Add(new CountryInfo("GY", BusinessResources.CountryGuyana));
            		countries.Add(new CountryInfo("HT", BusinessResources.CountryHaiti));
            		countries.Add(new CountryInfo("HM", BusinessResources.CountryHeardIslandAndMcdonaldIslands));
            		countries.Add(new CountryInfo("HN", BusinessResources.CountryHonduras));
            		countries.Add(new CountryInfo("HK", BusinessResources.CountryHongKong));
            		countries.Add(new CountryInfo("HU", BusinessResources.CountryHungary));
            		countries.Add(new CountryInfo("IS", BusinessResources.CountryIceland));
            		countries.Add(new CountryInfo("IN", BusinessResources.CountryIndia));
            		countries.Add(new CountryInfo("ID", BusinessResources.CountryIndonesia));
            		countries.Add(new CountryInfo("IR", BusinessResources.CountryIranIslamicRepublicOf));
            		countries.Add(new CountryInfo("IQ", BusinessResources.CountryIraq));
            		countries.Add(new CountryInfo("IE", BusinessResources.CountryIreland));
            		countries.Add(new CountryInfo("IM", BusinessResources.CountryIsleOfMan));
            		countries.Add(new CountryInfo("IL", BusinessResources.CountryIsrael));
            		countries.Add(new CountryInfo("IT", BusinessResources.CountryItaly));
            		countries.Add(new CountryInfo("JM", BusinessResources.CountryJamaica));
            		countries.Add(new CountryInfo("JP", BusinessResources.CountryJapan));
            		countries.Add(new CountryInfo("JE", BusinessResources.CountryJersey));
            		countries.Add(new CountryInfo("JO", BusinessResources.CountryJordan));
            		countries.Add(new CountryInfo("KZ", BusinessResources.CountryKazakhstan));
            		countries.Add(new CountryInfo("KE", BusinessResources.CountryKenya));
            		countries.Add(new CountryInfo("KI", BusinessResources.CountryKiribati));
            		countries.Add(new CountryInfo("KP", BusinessResources.CountryKoreaDemocraticPeopleRepublicOf));
            		countries.Add(new CountryInfo("KR", BusinessResources.CountryKoreaRepublicOf));
            		countries.Add(new CountryInfo("KW", BusinessResources.CountryKuwait));
            		countries.Add(new CountryInfo("KG", BusinessResources.CountryKyrgyzstan));
            		countries.Add(new CountryInfo("LA", BusinessResources.CountryLaoPeopleDemocraticRepublic));
            		countries.Add(new CountryInfo("LV", BusinessResources.CountryLatvia));
            		countries.Add(new CountryInfo("LB", BusinessResources.CountryLebanon));
            		countries.Add(new CountryInfo("LS", BusinessResources.CountryLesotho));
            		countries.Add(new CountryInfo("LR", BusinessResources.CountryLiberia));
            		countries.Add(new CountryInfo("LY", BusinessResources.CountryLibyanArabJamahiriya));
            		countries.Add(new CountryInfo("LI", BusinessResources.CountryLiechtenstein));
            		countries.Add(new CountryInfo("LT", BusinessResources.CountryLithuania));
            		countries.Add(new CountryInfo("LU", BusinessResources.CountryLuxembourg));
            		countries.Add(new CountryInfo("MO", BusinessResources.CountryMacao));
            		countries.Add(new CountryInfo("MK", BusinessResources.CountryMacedoniaTheFormerYugoslavRepublicOf));
            		countries.Add(new CountryInfo("MG", BusinessResources.CountryMadagascar));
            		countries.Add(new CountryInfo("MW", BusinessResources.CountryMalawi));
            		countries.Add(new CountryInfo("MY", BusinessResources.CountryMalaysia));
            		countries.Add(new CountryInfo("MV", BusinessResources.CountryMaldives));
            		countries.Add(new CountryInfo("ML", BusinessResources.CountryMali));
            		countries.Add(new CountryInfo("MT", BusinessResources.CountryMalta));
            		countries.Add(new CountryInfo("MH", BusinessResources.CountryMarshallIslands));
            		countries.Add(new CountryInfo("MQ", BusinessResources.CountryMartinique));
            		countries.Add(new CountryInfo("MR", BusinessResources.CountryMauritania));
            		countries.Add(new CountryInfo("MU", BusinessResources.CountryMauritius));
            		countries.Add(new CountryInfo("YT", BusinessResources.CountryMayotte));
            		countries.Add(new CountryInfo("MX", BusinessResources.CountryMexico));
            		countries.Add(new CountryInfo("FM", BusinessResources.CountryMicronesiaFederatedStatesOf));
            		countries.Add(new CountryInfo("MD", BusinessResources.CountryMoldova));
            		countries.Add(new CountryInfo("MC", BusinessResources.CountryMonaco));
            		countries.Add(new CountryInfo("MN", BusinessResources.CountryMongolia));
            		countries.Add(new CountryInfo("ME", BusinessResources.CountryMontenegro));
            		countries.Add(new CountryInfo("MS", BusinessResources.CountryMontserrat));
            		countries.Add(new CountryInfo("MA", BusinessResources.CountryMorocco));
            		countries.Add(new CountryInfo("MZ", BusinessResources.CountryMozambique));
            		countries.Add(new CountryInfo("MM", BusinessResources.CountryMyanmar));
            		countries.Add(new CountryInfo("NA", BusinessResources.CountryNamibia));
            		countries.Add(new CountryInfo("NR", BusinessResources.CountryNauru));
            		countries.Add(new CountryInfo("NP", BusinessResources.CountryNepal));
            		// This entry sits under its English resource name between Nepal and
            		// NewCaledonia, so its code is out of step with its neighbours. The lookups do
            		// not rely on codes being in order, so this has no effect on them.
            		countries.Add(new CountryInfo("AN", BusinessResources.CountryNetherlandsAntilles));
            		countries.Add(new CountryInfo("NC", BusinessResources.CountryNewCaledonia));
            		countries.Add(new CountryInfo("NZ", BusinessResources.CountryNewZealand));
            		countries.Add(new CountryInfo("NI", BusinessResources.CountryNicaragua));
            		countries.Add(new CountryInfo("NE", BusinessResources.CountryNiger));
            		countries.Add(new CountryInfo("NG", BusinessResources.CountryNigeria));
            		countries.Add(new CountryInfo("NU", BusinessResources.CountryNiue));
            		countries.Add(new CountryInfo("NF", BusinessResources.CountryNorfolkIsland));
            		countries.Add(new CountryInfo("MP", BusinessResources.CountryNorthernMarianaIslands));
            		countries.Add(new CountryInfo("NO", BusinessResources.CountryNorway));
            		countries.Add(new CountryInfo("OM", BusinessResources.CountryOman));
            		countries.Add(new CountryInfo("PK", BusinessResources.CountryPakistan));
            		countries.Add(new CountryInfo("PW", BusinessResources.CountryPalau));
            		countries.Add(new CountryInfo("PS", BusinessResources.CountryPalestinianTerritoryOccupied));
            		countries.Add(new CountryInfo("PA", BusinessResources.CountryPanama));
            		countries.Add(new CountryInfo("PG", BusinessResources.CountryPapuaNewGuinea));
            		countries.Add(new CountryInfo("PY", BusinessResources.CountryParaguay));
            		countries.Add(new CountryInfo("PE", BusinessResources.CountryPeru));
            		countries.Add(new CountryInfo("PH", BusinessResources.CountryPhilippines));
            		countries.Add(new CountryInfo("PN", BusinessResources.CountryPitcairn));
            		countries.Add(new CountryInfo("PL", BusinessResources.CountryPoland));
            		countries.Add(new CountryInfo("PT", BusinessResources.CountryPortugal));
            		countries.Add(new CountryInfo("PR", BusinessResources.CountryPuertoRico));
            		countries.Add(new CountryInfo("QA", BusinessResources.CountryQatar));
            		countries.Add(new CountryInfo("RE", BusinessResources.CountryReunion));
            		countries.Add(new CountryInfo("RO", BusinessResources.CountryRomania));
            		countries.Add(new CountryInfo("RU", BusinessResources.CountryRussia));
            		countries.Add(new CountryInfo("RW", BusinessResources.CountryRwanda));
            		countries.Add(new CountryInfo("BL", BusinessResources.CountrySaintBarthelemy));
            		countries.Add(new CountryInfo("SH", BusinessResources.CountrySaintHelena));
            		countries.Add(new CountryInfo("KN", BusinessResources.CountrySaintKittsAndNevis));
            		countries.Add(new CountryInfo("LC", BusinessResources.CountrySaintLucia));
            		countries.Add(new CountryInfo("MF", BusinessResources.CountrySaintMartin));
            		countries.Add(new CountryInfo("PM", BusinessResources.CountrySaintPierreAndMiquelon));
            		countries.Add(new CountryInfo("VC", BusinessResources.CountrySaintVincentAndTheGrenadines));
            		countries.Add(new CountryInfo("WS", BusinessResources.CountrySamoa));
            		countries.Add(new CountryInfo("SM", BusinessResources.CountrySanMarino));
            		countries.Add(new CountryInfo("ST", BusinessResources.CountrySaoTomeAndPrincipe));
            		countries.Add(new CountryInfo("SA", BusinessResources.CountrySaudiArabia));
            		countries.Add(new CountryInfo("SN", BusinessResources.CountrySenegal));
            		countries.Add(new CountryInfo("RS", BusinessResources.CountrySerbia));
            		countries.Add(new CountryInfo("SC", BusinessResources.CountrySeychelles));
            		countries.Add(new CountryInfo("SL", BusinessResources.CountrySierraLeone));
            		countries.Add(new CountryInfo("SG", BusinessResources.CountrySingapore));
            		countries.Add(new CountryInfo("SK", BusinessResources.CountrySlovakia));
            		countries.Add(new CountryInfo("SI", BusinessResources.CountrySlovenia));
            		countries.Add(new CountryInfo("SB", BusinessResources.CountrySolomonIslands));
            		countries.Add(new CountryInfo("SO", BusinessResources.CountrySomalia));
            		countries.Add(new CountryInfo("ZA", BusinessResources.CountrySouthAfrica));
            		countries.Add(new CountryInfo("GS", BusinessResources.CountrySouthGeorgiaAndTheSouthSandwichIslands));
            		countries.Add(new CountryInfo("ES", BusinessResources.CountrySpain));
            		countries.Add(new CountryInfo("LK", BusinessResources.CountrySriLanka));
            		countries.Add(new CountryInfo("SD", BusinessResources.CountrySudan));
            		countries.Add(new CountryInfo("SR", BusinessResources.CountrySuriname));
            		countries.Add(new CountryInfo("SJ", BusinessResources.CountrySvalbardAndJanMayen));
            		countries.Add(new CountryInfo("SZ", BusinessResources.CountrySwaziland));
            		countries.Add(new CountryInfo("SE", BusinessResources.CountrySweden));
            		countries.Add(new CountryInfo("CH", BusinessResources.CountrySwitzerland));
            		countries.Add(new CountryInfo("SY", BusinessResources.CountrySyrianArabRepublic));
            		countries.Add(new CountryInfo("TW", BusinessResources.CountryTaiwan));
            		countries.Add(new CountryInfo("TJ", BusinessResources.CountryTajikistan));
            		countries.Add(new CountryInfo("TZ", BusinessResources.CountryTanzaniaUnitedRepublicOf));
            		countries.Add(new CountryInfo("TH", BusinessResources.CountryThailand));
            		countries.Add(new CountryInfo("TL", BusinessResources.CountryTimorLeste));
            		countries.Add(new CountryInfo("TG", BusinessResources.CountryTogo));
            		countries.Add(new CountryInfo("TK", BusinessResources.CountryTokelau));
            		countries.Add(new CountryInfo("TO", BusinessResources.CountryTonga));
            		countries.Add(new CountryInfo("TT", BusinessResources.CountryTrinidadAndTobago));
            		countries.Add(new CountryInfo("TN", BusinessResources.CountryTunisia));
            		countries.Add(new CountryInfo("TR", BusinessResources.CountryTurkey));
            		countries.Add(new CountryInfo("TM", BusinessResources.CountryTurkmenistan));
            		countries.Add(new CountryInfo("TC", BusinessResources.CountryTurksAndCaicosIslands));
            		countries.Add(new CountryInfo("TV", BusinessResources.CountryTuvalu));
            		countries.Add(new CountryInfo("UG", BusinessResources.CountryUganda));
            		countries.Add(new CountryInfo("UA", BusinessResources.CountryUkraine));
            		countries.Add(new CountryInfo("AE", BusinessResources.CountryUnitedArabEmirates));
            		countries.Add(new CountryInfo("UM", BusinessResources.CountryUnitedStatesMinorOutlyingIslands));
            		countries.Add(new CountryInfo("UY", BusinessResources.CountryUruguay));
            		countries.Add(new CountryInfo("UZ", BusinessResources.CountryUzbekistan));
            		countries.Add(new CountryInfo("VU", BusinessResources.CountryVanuatu));
            		countries.Add(new CountryInfo("VA", BusinessResources.CountryVaticanCityState));
            		countries.Add(new CountryInfo("VE", BusinessResources.CountryVenezuela));
            		countries.Add(new CountryInfo("VN", BusinessResources.CountryVietNam));
            		countries.Add(new CountryInfo("VG", BusinessResources.CountryVirginIslandsBritish));
            		countries.Add(new CountryInfo("VI", BusinessResources.CountryVirginIslandsUs));
            		countries.Add(new CountryInfo("WF", BusinessResources.CountryWallisAndFutuna));
            		countries.Add(new CountryInfo("EH", BusinessResources.CountryWesternSahara));
            		countries.Add(new CountryInfo("YE", BusinessResources.CountryYemen));
            		countries.Add(new CountryInfo("ZM", BusinessResources.CountryZambia));
            		// Last entry. After the constructor finishes, the list holds the placeholder
            		// plus 246 country rows, and nothing in this class adds to it or removes from
            		// it again.
            		countries.Add(new CountryInfo("ZW", BusinessResources.CountryZimbabwe));
        	}

        	/// <summary>
        	/// Hands out the shared list itself, not a copy. Adding, removing or reordering items
        	/// through it changes what GetCountryCode and GetCountryName see, because both of them
        	/// iterate this property.
        	/// </summary>
        	public static SortableBindingList<CountryInfo> Countries
        	{
            		// Reading this property is enough to trigger the static constructor, so the
            		// list is already filled by the time it is returned.
            		get { return countries; }
        	}

        	/// <summary>
        	/// Maps a display name to its code with a linear search over the list, comparing both
        	/// sides after ToUpper. For example, passing the Germany resource text in any letter
        	/// case returns "DE". Null, empty and unknown names all give String.Empty, so callers
        	/// cannot tell these cases apart from the result alone.
        	/// </summary>
        	public static string GetCountryCode(string countryName)
        	{
            		// Checks null and empty before the loop. Without this, calling ToUpper on a
            		// null countryName inside the loop would throw. An empty name would also match
            		// the placeholder row and return String.Empty anyway.
            		if (String.IsNullOrEmpty(countryName))
                		return String.Empty;

            		// Iterates the live shared list. If another caller changes the list during
            		// this loop, the enumerator of the underlying collection may throw.
            		foreach (var item in Countries)
            		{
                		// Upper-casing both strings makes the match case-insensitive. ToUpper uses
                		// the current culture, so the same pair of strings can compare differently
                		// under different cultures. This compares against the names stored at
                		// construction, so a name in another language than the one loaded then
                		// will not match. If two entries share a name, the earlier one wins.
                		if (item.CountryName.ToUpper() == countryName.ToUpper())
                    			return item.CountryCode;
            		}

            		// Reached when no entry's name matched, including for whitespace-only input,
            		// which the IsNullOrEmpty check above lets through.
            		return String.Empty;
        	}

        	/// <summary>
        	/// Reverse of GetCountryCode: a linear, case-insensitive search on codes that returns
        	/// the stored display name. For example, "de", "De" and "DE" all stop at the Germany
        	/// row and return its resource text, while "XX" scans all 247 rows and returns
        	/// String.Empty.
        	/// </summary>
        	public static string GetCountryName(String countryCode)
        	{
            		// Empty and null codes return String.Empty here, before the loop. This keeps
            		// the placeholder row from ever matching, since its code is String.Empty.
            		if (String.IsNullOrEmpty(countryCode))
                		return String.Empty;

            		// Walks the same shared list as GetCountryCode, from its first entry to its
            		// last, so any reordering made through Countries can change which entry is
            		// reached first.
            		foreach (var item in Countries)
            		{
                		// Upper-casing both codes makes the match case-insensitive. Codes in this
                		// table are two ASCII letters, so ToUpper gives a single form for each of
                		// them. The first matching entry returns its name, so a duplicate code
                		// added later in the list would never be returned.
                		if (item.CountryCode.ToUpper() == countryCode.ToUpper())
                    			return item.CountryName;
            		}

            		// No entry had the given code. Callers get the same String.Empty as for null
            		// or empty input, so an empty result cannot show whether the code was missing
            		// or unknown.
            		return String.Empty;
        	}

	}
}
