/*
 * Builds a fixed table of countries keyed by two-letter ISO code, then serves name lookups and an
 * ordered listing. Init fills two collections through the private Add helper: a dictionary for
 * lookup and a list that keeps call order for enumeration. Release drops both collections. Every
 * entry also passes a three-letter and a numeric code, but only the name and the two-letter code
 * are kept. GetCountry and GetEnumerator read whatever collections Init last built, so Init must
 * run again after a Release before the service is used.
 */
using System.Collections;
using System.Collections.Generic;


namespace Rendavio.Online.Guild
{
    // https://unstats.un.org/unsd/methodology/m49/
	public sealed class CountryService
	{
        /// <summary>
        /// Maps each two-letter code to its display name for GetCountry. It is created at
        /// declaration, so a lookup before Init finds nothing and returns an empty string instead
        /// of failing.
        /// </summary>
        Dictionary<string, string> m_codeToName = new Dictionary<string, string>();
        /// <summary>
        /// Holds the same code/name pairs as the dictionary, in the order Add was called.
        /// GetEnumerator yields them in that order, which a dictionary alone would not promise.
        /// </summary>
        List<KeyValuePair<string, string>> m_entries = new List<KeyValuePair<string, string>>();
        
        /// <summary>
        /// Builds nothing; only Init fills the table.
        /// </summary>
        public CountryService()
		{
		}

		/// <summary>
		/// Rebuilds the whole table from scratch. It serves both as first setup and as a reset
		/// after Release.
		/// </summary>
		public void Init()
		{
            // New collections rather than Clear: a second Init then leaves no duplicated list
            // entries, and Init still works after Release has set both fields to null.
            m_codeToName = new Dictionary<string, string>();
            m_entries = new List<KeyValuePair<string, string>>();

            // Placeholder entry added first, so any listing built from enumeration begins with it.
            // Its code is string.Empty, which is the key GetCountry needs to return "None".
            Add("None", string.Empty, string.Empty, string.Empty);
            // Only the name and the first code are stored. GetCountry("AF") returns "Afghanistan",
            // while "AFG" or "004" find nothing and return an empty string.
            Add("Afghanistan", "AF", "AFG", "004");
            Add("Aland Islands", "AX", "ALA", "248");
            Add("Albania", "AL", "ALB", "008");
            Add("Algeria", "DZ", "DZA", "012");
            Add("American Samoa", "AS", "ASM", "016");
            Add("Andorra", "AD", "AND", "020");
            Add("Angola", "AO", "AGO", "024");
            Add("Anguilla", "AI", "AIA", "660");
            Add("Antarctica", "AQ", "ATA", "010");
            Add("Antigua and Barbuda", "AG", "ATG", "028");
            Add("Argentina", "AR", "ARG", "032");
            Add("Armenia", "AM", "ARM", "051");
            Add("Aruba", "AW", "ABW", "533");
            Add("Australia", "AU", "AUS", "036");
            Add("Austria", "AT", "AUT", "040");
            Add("Azerbaijan", "AZ", "AZE", "031");
            Add("Bahamas", "BS", "BHS", "044");
            Add("Bahrain", "BH", "BHR", "048");
            Add("Bangladesh", "BD", "BGD", "050");
            Add("Barbados", "BB", "BRB", "052");
            Add("Belarus", "BY", "BLR", "112");
            Add("Belgium", "BE", "BEL", "056");
            Add("Belize", "BZ", "BLZ", "084");
            Add("Benin", "BJ", "BEN", "204");
            Add("Bermuda", "BM", "BMU", "060");
            Add("Bhutan", "BT", "BTN", "064");
            Add("Bolivia", "BO", "BOL", "068");
            Add("Bosnia and Herzegovina", "BA", "BIH", "070");
            Add("Botswana", "BW", "BWA", "072");
            Add("Bouvet Island", "BV", "BVT", "074");
            Add("Brazil", "BR", "BRA", "076");
            // The list keeps call order and is not sorted, so British Virgin Islands is listed and
            // enumerated before British Indian Ocean Territory.
            Add("British Virgin Islands", "VG", "VGB", "092");
            Add("British Indian Ocean Territory", "IO", "IOT", "086");
            Add("Brunei Darussalam", "BN", "BRN", "096");
            Add("Bulgaria", "BG", "BGR", "100");
            Add("Burkina Faso", "BF", "BFA", "854");
            Add("Burundi", "BI", "BDI", "108");
            Add("Cambodia", "KH", "KHM", "116");
            Add("Cameroon", "CM", "CMR", "120");
            Add("Canada", "CA", "CAN", "124");
            Add("Cape Verde", "CV", "CPV", "132");
            Add("Cayman Islands", "KY", "CYM", "136");
            Add("Central African Republic", "CF", "CAF", "140");
            Add("Chad", "TD", "TCD", "148");
            Add("Chile", "CL", "CHL", "152");
            Add("China", "CN", "CHN", "156");
            // This entry and the next sit straight after China rather than in alphabetical place,
            // so a listing shows them there.
            Add("Hong Kong, Special Administrative Region of China", "HK", "HKG", "344");
            Add("Macao, Special Administrative Region of China", "MO", "MAC", "446");
            Add("Christmas Island", "CX", "CXR", "162");
            Add("Cocos (Keeling) Islands", "CC", "CCK", "166");
            Add("Colombia", "CO", "COL", "170");
            Add("Comoros", "KM", "COM", "174");
            Add("Congo (Brazzaville)", "CG", "COG", "178");
            Add("Congo, Democratic Republic of the", "CD", "COD", "180");
            Add("Cook Islands", "CK", "COK", "184");
            Add("Costa Rica", "CR", "CRI", "188");
            // Names are stored exactly as written, accented letters included, so any display or
            // comparison of them must handle non-ASCII text.
            Add("Côte d'Ivoire", "CI", "CIV", "384");
            Add("Croatia", "HR", "HRV", "191");
            Add("Cuba", "CU", "CUB", "192");
            Add("Cyprus", "CY", "CYP", "196");
            Add("Czech Republic", "CZ", "CZE", "203");
            Add("Denmark", "DK", "DNK", "208");
            Add("Djibouti", "DJ", "DJI", "262");
            Add("Dominica", "DM", "DMA", "212");
            Add("Dominican Republic", "DO", "DOM", "214");
            Add("Ecuador", "EC", "ECU", "218");
            Add("Egypt", "EG", "EGY", "818");
            Add("El Salvador", "SV", "SLV", "222");
            Add("Equatorial Guinea", "GQ", "GNQ", "226");
            Add("Eritrea", "ER", "ERI", "232");
            Add("Estonia", "EE", "EST", "233");
            Add("Ethiopia", "ET", "ETH", "231");
            Add("Falkland Islands (Malvinas)", "FK", "FLK", "238");
            Add("Faroe Islands", "FO", "FRO", "234");
            Add("Fiji", "FJ", "FJI", "242");
            Add("Finland", "FI", "FIN", "246");
            Add("France", "FR", "FRA", "250");
            Add("French Guiana", "GF", "GUF", "254");
            Add("French Polynesia", "PF", "PYF", "258");
            Add("French Southern Territories", "TF", "ATF", "260");
            Add("Gabon", "GA", "GAB", "266");
            Add("Gambia", "GM", "GMB", "270");
            Add("Georgia", "GE", "GEO", "268");
            Add("Germany", "DE", "DEU", "276");
            Add("Ghana", "GH", "GHA", "288");
            Add("Gibraltar", "GI", "GIB", "292");
            Add("Greece", "GR", "GRC", "300");
            Add("Greenland", "GL", "GRL", "304");
            Add("Grenada", "GD", "GRD", "308");
            Add("Guadeloupe", "GP", "GLP", "312");
            Add("Guam", "GU", "GUM", "316");
            Add("Guatemala", "GT", "GTM", "320");
            Add("Guernsey", "GG", "GGY", "831");
            Add("Guinea", "GN", "GIN", "324");
            Add("Guinea-Bissau", "GW", "GNB", "624");
            Add("Guyana", "GY", "GUY", "328");
            Add("Haiti", "HT", "HTI", "332");
            Add("Heard Island and Mcdonald Islands", "HM", "HMD", "334");
            Add("Holy See (Vatican City State)", "VA", "VAT", "336");
            Add("Honduras", "HN", "HND", "340");
            Add("Hungary", "HU", "HUN", "348");
            Add("Iceland", "IS", "ISL", "352");
            Add("India", "IN", "IND", "356");
            Add("Indonesia", "ID", "IDN", "360");
            Add("Iran, Islamic Republic of", "IR", "IRN", "364");
            Add("Iraq", "IQ", "IRQ", "368");
            Add("Ireland", "IE", "IRL", "372");
            Add("Isle of Man", "IM", "IMN", "833");
            Add("Israel", "IL", "ISR", "376");
            Add("Italy", "IT", "ITA", "380");
            Add("Jamaica", "JM", "JAM", "388");
            Add("Japan", "JP", "JPN", "392");
            Add("Jersey", "JE", "JEY", "832");
            Add("Jordan", "JO", "JOR", "400");
            Add("Kazakhstan", "KZ", "KAZ", "398");
            Add("Kenya", "KE", "KEN", "404");
            Add("Kiribati", "KI", "KIR", "296");
            // Names that contain commas, like this one, are returned whole by GetCountry; nothing
            // splits or reorders them.
            Add("Korea, Democratic People's Republic of", "KP", "PRK", "408");
            Add("Korea, Republic of", "KR", "KOR", "410");
            Add("Kuwait", "KW", "KWT", "414");
            Add("Kyrgyzstan", "KG", "KGZ", "417");
            Add("Lao PDR", "LA", "LAO", "418");
            Add("Latvia", "LV", "LVA", "428");
            Add("Lebanon", "LB", "LBN", "422");
            Add("Lesotho", "LS", "LSO", "426");
            Add("Liberia", "LR", "LBR", "430");
            Add("Libya", "LY", "LBY", "434");
            Add("Liechtenstein", "LI", "LIE", "438");
            Add("Lithuania", "LT", "LTU", "440");
            Add("Luxembourg", "LU", "LUX", "442");
            Add("Macedonia, Republic of", "MK", "MKD", "807");
            Add("Madagascar", "MG", "MDG", "450");
            Add("Malawi", "MW", "MWI", "454");
            Add("Malaysia", "MY", "MYS", "458");
            Add("Maldives", "MV", "MDV", "462");
            Add("Mali", "ML", "MLI", "466");
            Add("Malta", "MT", "MLT", "470");
            Add("Marshall Islands", "MH", "MHL", "584");
            Add("Martinique", "MQ", "MTQ", "474");
            Add("Mauritania", "MR", "MRT", "478");
            Add("Mauritius", "MU", "MUS", "480");
            Add("Mayotte", "YT", "MYT", "175");
            Add("Mexico", "MX", "MEX", "484");
            Add("Micronesia, Federated States of", "FM", "FSM", "583");
            Add("Moldova", "MD", "MDA", "498");
            Add("Monaco", "MC", "MCO", "492");
            Add("Mongolia", "MN", "MNG", "496");
            Add("Montenegro", "ME", "MNE", "499");
            Add("Montserrat", "MS", "MSR", "500");
            Add("Morocco", "MA", "MAR", "504");
            Add("Mozambique", "MZ", "MOZ", "508");
            Add("Myanmar", "MM", "MMR", "104");
            Add("Namibia", "NA", "NAM", "516");
            Add("Nauru", "NR", "NRU", "520");
            Add("Nepal", "NP", "NPL", "524");
            Add("Netherlands", "NL", "NLD", "528");
            Add("Netherlands Antilles", "AN", "ANT", "530");
            Add("New Caledonia", "NC", "NCL", "540");
            Add("New Zealand", "NZ", "NZL", "554");
            Add("Nicaragua", "NI", "NIC", "558");
            Add("Niger", "NE", "NER", "562");
            Add("Nigeria", "NG", "NGA", "566");
            Add("Niue", "NU", "NIU", "570");
            Add("Norfolk Island", "NF", "NFK", "574");
            Add("Northern Mariana Islands", "MP", "MNP", "580");
            Add("Norway", "NO", "NOR", "578");
            Add("Oman", "OM", "OMN", "512");
            Add("Pakistan", "PK", "PAK", "586");
            Add("Palau", "PW", "PLW", "585");
            Add("Palestinian Territory, Occupied", "PS", "PSE", "275");
            Add("Panama", "PA", "PAN", "591");
            Add("Papua New Guinea", "PG", "PNG", "598");
            Add("Paraguay", "PY", "PRY", "600");
            Add("Peru", "PE", "PER", "604");
            Add("Philippines", "PH", "PHL", "608");
            Add("Pitcairn", "PN", "PCN", "612");
            Add("Poland", "PL", "POL", "616");
            Add("Portugal", "PT", "PRT", "620");
            Add("Puerto Rico", "PR", "PRI", "630");
            Add("Qatar", "QA", "QAT", "634");
            Add("Réunion", "RE", "REU", "638");
            Add("Romania", "RO", "ROU", "642");
            Add("Russian Federation", "RU", "RUS", "643");
            Add("Rwanda", "RW", "RWA", "646");
            Add("Saint-Barthélemy", "BL", "BLM", "652");
            Add("Saint Helena", "SH", "SHN", "654");
            Add("Saint Kitts and Nevis", "KN", "KNA", "659");
            Add("Saint Lucia", "LC", "LCA", "662");
            Add("Saint-Martin (French part)", "MF", "MAF", "663");
            Add("Saint Pierre and Miquelon", "PM", "SPM", "666");
            Add("Saint Vincent and Grenadines", "VC", "VCT", "670");
            Add("Samoa", "WS", "WSM", "882");
            Add("San Marino", "SM", "SMR", "674");
            Add("Sao Tome and Principe", "ST", "STP", "678");
            Add("Saudi Arabia", "SA", "SAU", "682");
            Add("Senegal", "SN", "SEN", "686");
            Add("Serbia", "RS", "SRB", "688");
            Add("Seychelles", "SC", "SYC", "690");
            Add("Sierra Leone", "SL", "SLE", "694");
            Add("Singapore", "SG", "SGP", "702");
            Add("Slovakia", "SK", "SVK", "703");
            Add("Slovenia", "SI", "SVN", "705");
            // The numeric code keeps its leading zero because it is passed as a string, but Add
            // discards it anyway.
            Add("Solomon Islands", "SB", "SLB", "090");
            Add("Somalia", "SO", "SOM", "706");
            Add("South Africa", "ZA", "ZAF", "710");
            Add("South Georgia and the South Sandwich Islands", "GS", "SGS", "239");
            Add("South Sudan", "SS", "SSD", "728");
            Add("Spain", "ES", "ESP", "724");
            Add("Sri Lanka", "LK", "LKA", "144");
            Add("Sudan", "SD", "SDN", "736");
            // The asterisk is part of the stored name, so GetCountry("SR") returns "Suriname *"
            // with it.
            Add("Suriname *", "SR", "SUR", "740");
            Add("Svalbard and Jan Mayen Islands", "SJ", "SJM", "744");
            Add("Swaziland", "SZ", "SWZ", "748");
            Add("Sweden", "SE", "SWE", "752");
            Add("Switzerland", "CH", "CHE", "756");
            Add("Syrian Arab Republic (Syria)", "SY", "SYR", "760");
            Add("Taiwan, Republic of China", "TW", "TWN", "158");
            Add("Tajikistan", "TJ", "TJK", "762");
            // Here too the asterisk sits inside the stored name and appears in lookups and in
            // enumeration.
            Add("Tanzania *, United Republic of", "TZ", "TZA", "834");
            Add("Thailand", "TH", "THA", "764");
            Add("Timor-Leste", "TL", "TLS", "626");
            Add("Togo", "TG", "TGO", "768");
            Add("Tokelau", "TK", "TKL", "772");
            Add("Tonga", "TO", "TON", "776");
            Add("Trinidad and Tobago", "TT", "TTO", "780");
            Add("Tunisia", "TN", "TUN", "788");
            Add("Turkey", "TR", "TUR", "792");
            Add("Turkmenistan", "TM", "TKM", "795");
            Add("Turks and Caicos Islands", "TC", "TCA", "796");
            Add("Tuvalu", "TV", "TUV", "798");
            Add("Uganda", "UG", "UGA", "800");
            Add("Ukraine", "UA", "UKR", "804");
            Add("United Arab Emirates", "AE", "ARE", "784");
            // The key is "GB", so a lookup with "UK" returns an empty string.
            Add("United Kingdom", "GB", "GBR", "826");
            // GetCountry("US") returns the full stored name "United States of America"; no short
            // form is kept.
            Add("United States of America", "US", "USA", "840");
            Add("United States Minor Outlying Islands", "UM", "UMI", "581");
            Add("Uruguay", "UY", "URY", "858");
            Add("Uzbekistan", "UZ", "UZB", "860");
            Add("Vanuatu", "VU", "VUT", "548");
            Add("Venezuela (Bolivarian Republic of)", "VE", "VEN", "862");
            Add("Viet Nam", "VN", "VNM", "704");
            Add("Virgin Islands, US", "VI", "VIR", "850");
            Add("Wallis and Futuna Islands", "WF", "WLF", "876");
            Add("Western Sahara", "EH", "ESH", "732");
            Add("Yemen", "YE", "YEM", "887");
            Add("Zambia", "ZM", "ZMB", "894");
            Add("Zimbabwe", "ZW", "ZWE", "716");
        }
        
		/// <summary>
		/// Drops both collections. Until Init runs again, GetCountry and enumeration dereference
		/// null and throw NullReferenceException.
		/// </summary>
		public void Release()
		{
            m_codeToName = null;
            m_entries = null;
        }

        /// <summary>
        /// Accepts the three-letter and numeric codes but discards them.
        /// </summary>
        void Add(string name,  string isoAlpha2Code, string isoAlpha3Code, string isoNumericCode)
        {
            // Indexer assignment overwrites. If a two-letter code were repeated, lookups would
            // return the later name while the list below would hold both entries.
            m_codeToName[isoAlpha2Code] = name;
            // Appended after the dictionary write, so the list keeps call order for GetEnumerator.
            m_entries.Add(new KeyValuePair<string, string>(isoAlpha2Code, name));
        }

        /// <summary>
        /// A public GetEnumerator lets foreach run directly over a CountryService. It yields (code,
        /// name) pairs in call order, placeholder first.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // The iterator is lazy: m_entries is read on the first MoveNext, not when
            // GetEnumerator is called. An Init or Release in between changes which list is walked.
            foreach (var it in m_entries)
            {
                yield return it;
            }
        }

        /// <summary>
        /// Matches the two-letter code exactly and case-sensitively: "JP" gives "Japan", while "jp"
        /// or "XX" give an empty string. The code must not be null, since Dictionary.TryGetValue
        /// throws ArgumentNullException for a null key.
        /// </summary>
        public string GetCountry(string isoAlpha2Code)
        {
            string name = string.Empty;
            if(m_codeToName.TryGetValue(isoAlpha2Code, out name))
            {
                return name;
            }
            // Unknown codes return string.Empty rather than null, so callers can display the
            // result directly.
            return string.Empty;
        }
    }
}
