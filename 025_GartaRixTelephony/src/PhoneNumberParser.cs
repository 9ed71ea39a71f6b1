/*
 * Converts free-form phone numbers between a local, dialable form and a "+"-prefixed canonical
 * form. It uses a static table of calling codes and a home country chosen once in the constructor.
 * Normalize, GetCanonicalNumber and GetCountryCode each begin with FilterNumber, which keeps only
 * digits and '+', and then test for a leading '+' or the home international dial prefix to decide
 * whether a country code follows. GetCountryCode finds that code by taking the first table entry
 * whose digits prefix the number, and GetCountryInfo maps a numeric code back to its entry.
 * Normalize strips a home-country code and applies the home regex rewrite, while
 * GetCanonicalNumber builds the "+" form and calls Normalize on numbers it treats as local. Both
 * tables are static and shared by all instances; the per-instance fields come from the
 * constructor, though several have public setters.
 */
namespace GartaRix.Telephony {
	using System;
	using System.Text;
	using System.Text.RegularExpressions;

	//
	// http://nanpa.com
	//
	public class PhoneNumberParser {
		#region Country data

		/// <summary>
		/// Calling-code entries ordered by digit count: every five-digit code comes first, then
		/// four-, three- and two-digit codes, and the one-digit codes last. GetCountryCode returns
		/// the first entry whose Digits prefix the number, so this order makes the longest code
		/// win. For example, "+77…" resolves to 77 before 7 is reached, and "+7940…" resolves to
		/// 7940. Several codes appear twice (242, 255, 590, 64 and others). GetCountryInfo returns
		/// the earlier one, so code 255 yields the Zanzibar entry with prefix "00", not the later
		/// entry with "000". New entries must keep the length ordering.
		/// </summary>
		private static CountryInfo [] _countries = new CountryInfo [] {
			new CountryInfo() {
				// CountryCode and Digits hold the same code, as a number and as text. The number
				// is what callers pass in and compare, and Digits is what GetCountryCode matches
				// against the dialed text and what Normalize counts when stripping.
				// InternationalDialPrefix is accepted in place of '+' at the start of a number and
				// is put in place of '+' on foreign numbers. Only the United Kingdom entry sets
				// LocalPrefix, and only the US/Canada entry has a pattern in Regex and
				// RegexFormat.
				CountryCode = 88213,
				Name = "EMSAT (Mobile Satellite service)",
				Digits = "88213",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 88216,
				Name = "Thuraya (Mobile Satellite service)",
				Digits = "88216",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 99544,
				Name = "Abkhazia",
				Digits = "99544",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 5399,
				Name = "Cuba (Guantanamo Bay)",
				Digits = "5399",
				InternationalDialPrefix = "119",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 5399,
				Name = "Guantanamo Bay",
				Digits = "5399",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 7840,
				Name = "Abkhazia",
				Digits = "7840",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 7940,
				Name = "Abkhazia",
				Digits = "7940",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 8810,
				Name = "ICO Global (Mobile Satellite Service)",
				Digits = "8810",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 8811,
				Name = "ICO Global (Mobile Satellite Service)",
				Digits = "8811",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 8812,
				Name = "Ellipso (Mobile Satellite service)",
				Digits = "8812",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 8813,
				Name = "Ellipso (Mobile Satellite service)",
				Digits = "8813",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 8816,
				Name = "Iridium (Mobile Satellite service)",
				Digits = "8816",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 8817,
				Name = "Iridium (Mobile Satellite service)",
				Digits = "8817",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 8818,
				Name = "Globalstar (Mobile Satellite Service)",
				Digits = "8818",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 8819,
				Name = "Globalstar (Mobile Satellite Service)",
				Digits = "8819",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 212,
				Name = "Morocco",
				Digits = "212",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 213,
				Name = "Algeria",
				Digits = "213",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 216,
				Name = "Tunisia",
				Digits = "216",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 218,
				Name = "Libya",
				Digits = "218",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 220,
				Name = "Gambia",
				Digits = "220",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 221,
				Name = "Senegal",
				Digits = "221",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 222,
				Name = "Mauritania",
				Digits = "222",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 223,
				Name = "Mali",
				Digits = "223",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 224,
				Name = "Guinea",
				Digits = "224",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 225,
				Name = "Ivory Coast",
				Digits = "225",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 226,
				Name = "Burkina Faso",
				Digits = "226",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 227,
				Name = "Niger",
				Digits = "227",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 228,
				Name = "Togo",
				Digits = "228",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 229,
				Name = "Benin",
				Digits = "229",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 230,
				Name = "Mauritius",
				Digits = "230",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 231,
				Name = "Liberia",
				Digits = "231",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 232,
				Name = "Sierra Leone",
				Digits = "232",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 233,
				Name = "Ghana",
				Digits = "233",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 234,
				Name = "Nigeria",
				Digits = "234",
				InternationalDialPrefix = "009",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 235,
				Name = "Chad",
				Digits = "235",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 236,
				Name = "Central African Republic",
				Digits = "236",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 237,
				Name = "Cameroon",
				Digits = "237",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 238,
				Name = "Cape Verde",
				Digits = "238",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 239,
				Name = "Sao Tomé and Príncipe",
				Digits = "239",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 240,
				Name = "Equatorial Guinea",
				Digits = "240",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 241,
				Name = "Gabon",
				Digits = "241",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 242,
				Name = "Congo - Brazzaville",
				Digits = "242",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 242,
				Name = "Congo",
				Digits = "242",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 243,
				Name = "Congo - Kinshasa",
				Digits = "243",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 244,
				Name = "Angola",
				Digits = "244",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 245,
				Name = "Guinea-Bissau",
				Digits = "245",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 246,
				Name = "Diego Garcia",
				Digits = "246",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 246,
				Name = "British Indian Ocean Territory",
				Digits = "246",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 247,
				Name = "Ascension",
				Digits = "247",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 248,
				Name = "Seychelles",
				Digits = "248",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 249,
				Name = "Sudan",
				Digits = "249",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 250,
				Name = "Rwanda",
				Digits = "250",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 251,
				Name = "Ethiopia",
				Digits = "251",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 252,
				Name = "Somalia",
				Digits = "252",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 253,
				Name = "Djibouti",
				Digits = "253",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 254,
				Name = "Kenya",
				Digits = "254",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 255,
				Name = "Zanzibar",
				Digits = "255",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 255,
				Name = "Tanzania",
				Digits = "255",
				InternationalDialPrefix = "000",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 256,
				Name = "Uganda",
				Digits = "256",
				InternationalDialPrefix = "000",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 257,
				Name = "Burundi",
				Digits = "257",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 258,
				Name = "Mozambique",
				Digits = "258",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 260,
				Name = "Zambia",
				Digits = "260",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 261,
				Name = "Madagascar",
				Digits = "261",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 262,
				Name = "Réunion",
				Digits = "262",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 262,
				Name = "Mayotte",
				Digits = "262",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 263,
				Name = "Zimbabwe",
				Digits = "263",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 264,
				Name = "Namibia",
				Digits = "264",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 265,
				Name = "Malawi",
				Digits = "265",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 266,
				Name = "Lesotho",
				Digits = "266",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 267,
				Name = "Botswana",
				Digits = "267",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 268,
				Name = "Swaziland",
				Digits = "268",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 269,
				Name = "Comoros",
				Digits = "269",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 290,
				Name = "Saint Helena",
				Digits = "290",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 291,
				Name = "Eritrea",
				Digits = "291",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 297,
				Name = "Aruba",
				Digits = "297",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 298,
				Name = "Faroe Islands",
				Digits = "298",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 299,
				Name = "Greenland",
				Digits = "299",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 350,
				Name = "Gibraltar",
				Digits = "350",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 351,
				Name = "Portugal",
				Digits = "351",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 352,
				Name = "Luxembourg",
				Digits = "352",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 353,
				Name = "Ireland",
				Digits = "353",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 354,
				Name = "Iceland",
				Digits = "354",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 355,
				Name = "Albania",
				Digits = "355",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 356,
				Name = "Malta",
				Digits = "356",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 357,
				Name = "Cyprus",
				Digits = "357",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 358,
				Name = "Finland",
				Digits = "358",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 359,
				Name = "Bulgaria",
				Digits = "359",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 370,
				Name = "Lithuania",
				Digits = "370",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 371,
				Name = "Latvia",
				Digits = "371",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 372,
				Name = "Estonia",
				Digits = "372",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 373,
				Name = "Moldova",
				Digits = "373",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 374,
				Name = "Armenia",
				Digits = "374",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 375,
				Name = "Belarus",
				Digits = "375",
				InternationalDialPrefix = "810",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 376,
				Name = "Andorra",
				Digits = "376",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 377,
				Name = "Monaco",
				Digits = "377",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 378,
				Name = "San Marino",
				Digits = "378",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 379,
				Name = "Vatican",
				Digits = "379",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 380,
				Name = "Ukraine",
				Digits = "380",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 381,
				Name = "Serbia",
				Digits = "381",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 382,
				Name = "Montenegro",
				Digits = "382",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 385,
				Name = "Croatia",
				Digits = "385",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 386,
				Name = "Slovenia",
				Digits = "386",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 387,
				Name = "Bosnia and Herzegovina",
				Digits = "387",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 389,
				Name = "Macedonia",
				Digits = "389",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 420,
				Name = "Czech Republic",
				Digits = "420",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 421,
				Name = "Slovakia",
				Digits = "421",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 423,
				Name = "Liechtenstein",
				Digits = "423",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 500,
				Name = "South Georgia and the South Sandwich Islands",
				Digits = "500",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 500,
				Name = "Falkland Islands",
				Digits = "500",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 501,
				Name = "Belize",
				Digits = "501",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 502,
				Name = "Guatemala",
				Digits = "502",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 503,
				Name = "El Salvador",
				Digits = "503",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 504,
				Name = "Honduras",
				Digits = "504",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 505,
				Name = "Nicaragua",
				Digits = "505",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 506,
				Name = "Costa Rica",
				Digits = "506",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 507,
				Name = "Panama",
				Digits = "507",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 508,
				Name = "Saint Pierre and Miquelon",
				Digits = "508",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 509,
				Name = "Haiti",
				Digits = "509",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 590,
				Name = "Saint Martin",
				Digits = "590",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 590,
				Name = "Guadeloupe",
				Digits = "590",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 590,
				Name = "Saint Barthélemy",
				Digits = "590",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 591,
				Name = "Bolivia",
				Digits = "591",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 592,
				Name = "Guyana",
				Digits = "592",
				InternationalDialPrefix = "001",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 593,
				Name = "Ecuador",
				Digits = "593",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 594,
				Name = "French Guiana",
				Digits = "594",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 595,
				Name = "Paraguay",
				Digits = "595",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 596,
				Name = "French Antilles",
				Digits = "596",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 596,
				Name = "Martinique",
				Digits = "596",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 597,
				Name = "Suriname",
				Digits = "597",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 598,
				Name = "Uruguay",
				Digits = "598",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 599,
				Name = "Netherlands Antilles",
				Digits = "599",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 599,
				Name = "Curaçao",
				Digits = "599",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 670,
				Name = "Timor-Leste",
				Digits = "670",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 670,
				Name = "East Timor",
				Digits = "670",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 672,
				Name = "Australian External Territories",
				Digits = "672",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 672,
				Name = "Norfolk Island",
				Digits = "672",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 673,
				Name = "Brunei",
				Digits = "673",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 674,
				Name = "Nauru",
				Digits = "674",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 675,
				Name = "Papua New Guinea",
				Digits = "675",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 676,
				Name = "Tonga",
				Digits = "676",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 677,
				Name = "Solomon Islands",
				Digits = "677",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 678,
				Name = "Vanuatu",
				Digits = "678",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 679,
				Name = "Fiji",
				Digits = "679",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 680,
				Name = "Palau",
				Digits = "680",
				InternationalDialPrefix = "011",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 681,
				Name = "Wallis and Futuna",
				Digits = "681",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 682,
				Name = "Cook Islands",
				Digits = "682",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 683,
				Name = "Niue",
				Digits = "683",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 685,
				Name = "Samoa",
				Digits = "685",
				InternationalDialPrefix = "0",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 686,
				Name = "Kiribati",
				Digits = "686",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 687,
				Name = "New Caledonia",
				Digits = "687",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 688,
				Name = "Tuvalu",
				Digits = "688",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 689,
				Name = "French Polynesia",
				Digits = "689",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 690,
				Name = "Tokelau",
				Digits = "690",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 691,
				Name = "Micronesia",
				Digits = "691",
				InternationalDialPrefix = "011",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 692,
				Name = "Marshall Islands",
				Digits = "692",
				InternationalDialPrefix = "011",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 800,
				Name = "International Freephone Service",
				Digits = "800",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 808,
				Name = "International Shared Cost Service (ISCS)",
				Digits = "808",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 850,
				Name = "North Korea",
				Digits = "850",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 852,
				Name = "Hong Kong SAR China",
				Digits = "852",
				InternationalDialPrefix = "1666",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 853,
				Name = "Macau SAR China",
				Digits = "853",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 855,
				Name = "Cambodia",
				Digits = "855",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 856,
				Name = "Laos",
				Digits = "856",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 870,
				Name = "Inmarsat SNAC",
				Digits = "870",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 878,
				Name = "Universal Personal Telecommunications (UPT)",
				Digits = "878",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 880,
				Name = "Bangladesh",
				Digits = "880",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 881,
				Name = "Global Mobile Satellite System (GMSS)",
				Digits = "881",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 886,
				Name = "Taiwan",
				Digits = "886",
				InternationalDialPrefix = "002",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 960,
				Name = "Maldives",
				Digits = "960",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 961,
				Name = "Lebanon",
				Digits = "961",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 962,
				Name = "Jordan",
				Digits = "962",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 963,
				Name = "Syria",
				Digits = "963",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 964,
				Name = "Iraq",
				Digits = "964",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 965,
				Name = "Kuwait",
				Digits = "965",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 966,
				Name = "Saudi Arabia",
				Digits = "966",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 967,
				Name = "Yemen",
				Digits = "967",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 968,
				Name = "Oman",
				Digits = "968",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 970,
				Name = "Palestinian Territory",
				Digits = "970",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 971,
				Name = "United Arab Emirates",
				Digits = "971",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 972,
				Name = "Israel",
				Digits = "972",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 973,
				Name = "Bahrain",
				Digits = "973",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 974,
				Name = "Qatar",
				Digits = "974",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 975,
				Name = "Bhutan",
				Digits = "975",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 976,
				Name = "Mongolia",
				Digits = "976",
				InternationalDialPrefix = "001",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 977,
				Name = "Nepal",
				Digits = "977",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 992,
				Name = "Tajikistan",
				Digits = "992",
				InternationalDialPrefix = "810",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 993,
				Name = "Turkmenistan",
				Digits = "993",
				InternationalDialPrefix = "810",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 994,
				Name = "Azerbaijan",
				Digits = "994",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 995,
				Name = "Georgia",
				Digits = "995",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 996,
				Name = "Kyrgyzstan",
				Digits = "996",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 998,
				Name = "Uzbekistan",
				Digits = "998",
				InternationalDialPrefix = "810",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 20,
				Name = "Egypt",
				Digits = "20",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 27,
				Name = "South Africa",
				Digits = "27",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 30,
				Name = "Greece",
				Digits = "30",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 31,
				Name = "Netherlands",
				Digits = "31",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 32,
				Name = "Belgium",
				Digits = "32",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 33,
				Name = "France",
				Digits = "33",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 34,
				Name = "Spain",
				Digits = "34",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 36,
				Name = "Hungary",
				Digits = "36",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 39,
				Name = "Italy",
				Digits = "39",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 40,
				Name = "Romania",
				Digits = "40",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 41,
				Name = "Switzerland",
				Digits = "41",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 43,
				Name = "Austria",
				Digits = "43",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 44,
				Name = "United Kingdom",
				Digits = "44",
				InternationalDialPrefix = "00",
				LocalPrefix = "0",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 45,
				Name = "Denmark",
				Digits = "45",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 46,
				Name = "Sweden",
				Digits = "46",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 47,
				Name = "Norway",
				Digits = "47",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 48,
				Name = "Poland",
				Digits = "48",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 49,
				Name = "Germany",
				Digits = "49",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 51,
				Name = "Peru",
				Digits = "51",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 52,
				Name = "Mexico",
				Digits = "52",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 53,
				Name = "Cuba",
				Digits = "53",
				InternationalDialPrefix = "119",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 54,
				Name = "Argentina",
				Digits = "54",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 55,
				Name = "Brazil",
				Digits = "55",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 56,
				Name = "Easter Island",
				Digits = "56",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 56,
				Name = "Chile",
				Digits = "56",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 57,
				Name = "Colombia",
				Digits = "57",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 58,
				Name = "Venezuela",
				Digits = "58",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 60,
				Name = "Malaysia",
				Digits = "60",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 61,
				Name = "Australia",
				Digits = "61",
				InternationalDialPrefix = "0011",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 62,
				Name = "Indonesia",
				Digits = "62",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 63,
				Name = "Philippines",
				Digits = "63",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 64,
				Name = "Chatham Island (New Zealand)",
				Digits = "64",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 64,
				Name = "New Zealand",
				Digits = "64",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 65,
				Name = "Singapore",
				Digits = "65",
				InternationalDialPrefix = "001",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 66,
				Name = "Thailand",
				Digits = "66",
				InternationalDialPrefix = "002",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 76,
				Name = "Kazakhstan",
				Digits = "76",
				InternationalDialPrefix = "810",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 77,
				Name = "Kazakhstan",
				Digits = "77",
				InternationalDialPrefix = "810",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 81,
				Name = "Japan",
				Digits = "81",
				InternationalDialPrefix = "010",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 82,
				Name = "South Korea",
				Digits = "82",
				InternationalDialPrefix = "001",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 84,
				Name = "Vietnam",
				Digits = "84",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 86,
				Name = "China",
				Digits = "86",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 90,
				Name = "Turkey",
				Digits = "90",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 91,
				Name = "India",
				Digits = "91",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 92,
				Name = "Pakistan",
				Digits = "92",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 93,
				Name = "Afghanistan",
				Digits = "93",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 94,
				Name = "Sri Lanka",
				Digits = "94",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 95,
				Name = "Myanmar",
				Digits = "95",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 98,
				Name = "Iran",
				Digits = "98",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			},
			new CountryInfo() {
				CountryCode = 1,
				Name = "United States/Canada",
				Digits = "1",
				InternationalDialPrefix = "011",
				Regex = @"^(1?)(\()?([0-9]{3})(\)|-| |\)-|\) )?([0-9]{3})(-| )?([0-9]{4}|[0-9]{4})$",
				RegexFormat = "$3$5$7"
			},
			new CountryInfo() {
				CountryCode = 7,
				Name = "Russia",
				Digits = "7",
				InternationalDialPrefix = "00",
				Regex = @"",
				RegexFormat = ""
			}
		};

		/// <summary>
		/// North American area codes, read only by FilterNumber's Array.BinarySearch to decide
		/// whether a ten-digit "+" number lacks its leading 1. BinarySearch gives correct answers
		/// only on a sorted array, so this list must stay in ascending order, or lookups can miss
		/// codes that are listed.
		/// </summary>
		private static int [] _areaCodes = new int [] {
			201,202,203,204,205,206,207,208,209,210,212,213,214,215,216,217,218,219,224,225,226,228,229,231,234,
			239,240,242,246,248,249,250,251,252,253,254,256,260,262,264,267,268,269,270,276,281,284,289,301,302,
			303,304,305,306,307,308,309,310,312,313,314,315,316,317,318,319,320,321,323,325,330,331,334,336,337,
			339,340,343,345,347,351,352,360,361,385,386,401,402,403,404,405,406,407,408,409,410,412,413,414,415,
			416,417,418,419,423,424,425,430,432,434,435,438,440,441,442,443,450,456,458,469,470,473,475,478,479,
			480,484,500,501,502,503,504,505,506,507,508,509,510,512,513,514,515,516,517,518,519,520,530,533,534,
			539,540,541,544,551,559,561,562,563,566,567,570,571,573,574,575,579,580,581,585,586,587,600,601,602,
			603,604,605,606,607,608,609,610,612,613,614,615,616,617,618,619,620,623,626,630,631,636,641,646,647,
			649,650,651,657,660,661,662,664,667,670,671,678,681,682,684,700,701,702,703,704,705,706,707,708,709,
			710,712,713,714,715,716,717,718,719,720,721,724,727,731,732,734,740,747,754,757,758,760,762,763,765,
			767,769,770,772,773,774,775,778,779,780,781,784,785,786,787,800,801,802,803,804,805,806,807,808,809,
			810,812,813,814,815,816,817,818,819,828,829,830,831,832,843,845,847,848,849,850,855,856,857,858,859,
			860,862,863,864,865,866,867,868,869,870,872,873,876,877,878,888,900,901,902,903,904,905,906,907,908,
			909,910,912,913,914,915,916,917,918,919,920,925,928,929,931,936,937,938,939,940,941,947,949,951,952,
			954,956,970,971,972,973,978,979,980,984,985,989
		};

		#endregion

		/// <summary>
		/// Home country code. The constructor sets it to -1 first and then to the requested code,
		/// or to 1 when that code has no table entry. GetCountryCode returns it for numbers with no
		/// leading '+' or dial prefix, and Normalize compares parsed codes with it.
		/// </summary>
		private int _countryCode;
		/// <summary>
		/// Starts at -1. It is read and written only through the AreaCode property and plays no
		/// part in parsing.
		/// </summary>
		private int _areaCode;
		/// <summary>
		/// Name copied from the matched table entry, or the default name set on the fallback path.
		/// </summary>
		private string _countryName;
		/// <summary>
		/// Home international dial prefix, "011" for code 1 and "00" for most entries. A number
		/// that starts with it is handled like one that starts with '+', and Normalize puts it in
		/// place of '+' on numbers for other countries.
		/// </summary>
		private string _intDialPrefix;
		/// <summary>
		/// Home local prefix. GetCanonicalNumber strips it from numbers it treats as local, and
		/// HasDialPrefix also accepts it. The fallback path sets it to null, and null means there
		/// is no local prefix.
		/// </summary>
		private string _localDialPrefix;
		/// <summary>
		/// Replacement pattern passed to Regex.Replace in Normalize. For code 1, "$3$5$7" keeps the
		/// area-code, exchange and line groups and drops the optional leading 1 and any separators.
		/// </summary>
		private string _rexFormat;
		/// <summary>
		/// Pattern a number must match before Normalize rewrites it with _rexFormat. It is built
		/// once in the constructor and reused by every call on this instance.
		/// </summary>
		private Regex _rex;

		/// <summary>
		/// Never -1 once the constructor has returned, because an unknown code falls back to 1.
		/// </summary>
		public int CountryCode {
			get { return _countryCode; }
		}

		/// <summary>
		/// Either the matched entry's name or "United States (Default)" after the fallback.
		/// </summary>
		public string CountryName {
			get { return _countryName; }
		}

		/// <summary>
		/// Not taken from the table: it stays -1 until a caller assigns it, and no method in this
		/// class reads it.
		/// </summary>
		public int AreaCode {
			get { return _areaCode; }
			set { _areaCode = value; }
		}

		/// <summary>
		/// Writable after construction. Changing it changes how Normalize, GetCanonicalNumber,
		/// HasDialPrefix and GetCountryCode detect international numbers, and a null value makes
		/// their StartsWith calls throw ArgumentNullException.
		/// </summary>
		public string InternationalDialPrefix {
			get { return _intDialPrefix; }
			set { _intDialPrefix = value; }
		}

		/// <summary>
		/// Null means no local prefix; HasDialPrefix and GetCanonicalNumber both test for null
		/// before calling StartsWith with it.
		/// </summary>
		public string LocalDialPrefix {
			get { return _localDialPrefix; }
			set { _localDialPrefix = value; }
		}

		/// <summary>
		/// Replacing this changes which numbers Normalize rewrites. RegExpFormat refers to this
		/// pattern's capture groups by number, so the two should be changed together.
		/// </summary>
		public Regex RegExp {
			get { return _rex; }
			set { _rex = value; }
		}

		/// <summary>
		/// Group references such as $7 refer to capture groups of RegExp, so this value is only
		/// meaningful together with that pattern.
		/// </summary>
		public string RegExpFormat {
			get { return _rexFormat; }
			set { _rexFormat = value; }
		}

		/// <summary>
		/// Counts table entries, duplicates included, so it is larger than the number of distinct
		/// codes.
		/// </summary>
		public int CountryCount {
			get { return _countries.Length; }
		}

		/// <summary>
		/// Tests the -1 sentinel set at the start of the constructor. The constructor always
		/// replaces it with a found code or with 1, so this reads true on any constructed instance.
		/// </summary>
		public bool IsInitialized {
			get { return _countryCode != -1; }
		}

		/// <summary>
		/// Selects the home country. When countryCode has no entry, for example 999, it falls back
		/// to US/Canada settings instead of failing, and marks the name as a default.
		/// </summary>
		public PhoneNumberParser(int countryCode) {
			_countryCode = -1;
			// Both codes start at -1; only _countryCode is replaced below, so _areaCode keeps -1.
			_areaCode = -1;

			// Linear scan returning the first entry with this code, so for a duplicated code the
			// earlier entry's name and prefixes are used.
			var country = GetCountryInfo(countryCode);
			if(country != null) {
				// countryCode is known to be in the table here, so it can never be -1.
				_countryCode = countryCode;
				_countryName = country.Name;
				_intDialPrefix = country.InternationalDialPrefix;
				_localDialPrefix = country.LocalPrefix;
				// Compiled once here; Normalize reuses this instance for every call rather than
				// building a new Regex.
				_rex = new Regex(country.Regex);
				_rexFormat = country.RegexFormat;
			} 
			else {
				// Fallback to US format.
				_rex = new Regex(@"^(1?)(\()?([0-9]{3})(\)|-| |\)-|\) )?([0-9]{3})(-| )?([0-9]{4}|[0-9]{4})$");
				// Same pattern and replacement as the table's code 1 entry, written out here so
				// the fallback needs no table lookup.
				_rexFormat = @"$3$5$7";
				// Uses code 1's "011" prefix and no local prefix, which agrees with the code 1
				// table entry, since that entry sets no LocalPrefix.
				_intDialPrefix = "011";
				_localDialPrefix = null;
				// Setting 1 rather than leaving -1 lets FilterNumber's area-code step run for the
				// fallback, because that step checks _countryCode == 1.
				_countryCode = 1;
				_countryName = "United States (Default)";
			}
		}

		private bool IsValid(string number) {
			return _rex.IsMatch(number);
		}

		/// <summary>
		/// Remove all characters from the input number except from [0-9] and the '+'
		/// character.
		/// </summary>
		/// <param name="number">The number to filter</param>
		/// <returns>A newly formatted number.</returns>
		public string FilterNumber(string number) {
			// A null number makes the foreach throw NullReferenceException. Normalize catches it,
			// while GetCanonicalNumber and GetCountryCode let it reach the caller.
			StringBuilder sb = new StringBuilder();

			foreach(char c in number) {
				// Char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9. Every '+' is
				// kept, not just a leading one, so a '+' in the middle of the input reaches the
				// callers.
				if(c == '+' || Char.IsDigit(c)) {
					sb.Append(c);
				}
			}

			// HACK: Work around the fact that country codes and area codes conflict
			// EX:   +1-310-555-1212 -> 13105551212
			// In this case the number needs to be parsed as +1310-555-1212 not +131-055-51212
			if(sb.Length > 0 && sb[0] == '+' && _countryCode == 1 && sb.Length == 11) {
				// The check above runs only for a code-1 parser, and only when the filtered text
				// is '+' followed by exactly ten characters. Example: "+310 555 1212" filters to
				// "+3105551212". Because 310 is listed, '1' is inserted to give "+13105551212";
				// without this step GetCountryCode would match "31" as the country. The
				// twelve-character result no longer passes the length test, so filtering it again
				// changes nothing. That matters because Normalize and GetCanonicalNumber filter
				// the same number more than once.
				try {
					// Joins the three characters after '+'. If Int32.Parse rejects them, the empty
					// catch leaves the number as filtered.
					int area = Int32.Parse(string.Format("{0}{1}{2}", sb[1], sb[2], sb[3]));
					// Array.BinarySearch returns a non-negative index only when the value is
					// present in the sorted _areaCodes.
					if (Array.BinarySearch(_areaCodes, area) >= 0) {
						sb.Insert(1, '1');
					}
				} 
				catch {}
			}

			// Empty input, or input with no digits or '+', yields an empty string. Callers that
			// index [0] on it then throw.
			return sb.ToString();
		}

		/// <summary>
		/// Normalizes a given number to a localized format, removing country codes
		/// or other leaders. Returns the number unormalized when unable to determine
		/// locale.
		/// </summary>
		/// <param name="number">The number to normalize</param>
		/// <returns>A normalized number or the original number.</returns>
		public string Normalize(string number) {
			// Any exception in this block is swallowed, and the current value of number is
			// returned. This includes IndexOutOfRangeException from number[0] on an empty string
			// and ArgumentOutOfRangeException from GetCountryCode on a short number.
			try {
				number = FilterNumber(number);

				// Counts the leading characters to drop: 1 for '+' or the dial prefix length, plus
				// the country code's digit count added below.
				int countryLength = 0;
				if(number[0] == '+') {
					countryLength = 1;
				}
				else if(number.StartsWith(_intDialPrefix)) {
					// Example for code 1: "01144…" starts with "011", so countryLength becomes 3
					// before the country digits are added.
					countryLength += _intDialPrefix.Length;					
				}

				// Check for country code.
				if(countryLength > 0) {
					// GetCountryCode filters again and repeats the prefix test on its own,
					// returning -1 when no table entry matches.
					int countryCode = GetCountryCode(number);
					CountryInfo countryInfo = GetCountryInfo(countryCode);
					if(countryInfo != null) {
						// Example: "+13105551212" counts 1 for '+' plus 1 for Digits "1", so
						// countryLength is 2 and the remainder is "3105551212".
						countryLength += countryInfo.Digits.Length;
					}

					// Verify that this number is for the loaded locale.
					if(countryCode != _countryCode) {
						// The number is in a different format, return the number untouched, but make sure
						// it has the correct local prefix.
						if(number[0] == '+') {
							// Example with code 1: "+4420…" becomes "0114420…", the form dialed
							// from the home country. A number that already began with the dial
							// prefix is returned as filtered. An unknown code (-1) also lands
							// here, since it never equals the home code.
							number = _intDialPrefix + number.Substring(1);
						}
						// Returning here skips the pattern rewrite, so numbers for other countries
						// are never reshaped by the home pattern.
						return number;
					}
					
					// Reached only when the code equals the home code, which always has a table
					// entry. The country digits are therefore always part of countryLength here.
					number = number.Substring(countryLength);
				}

				// A number that fails the pattern is returned without rewriting, but any home
				// country code has already been removed. For code 1, "13105551212" without '+'
				// reaches here untouched, and the optional "1?" group absorbs its leading 1.
				if(_rex.IsMatch(number)) {
					// For code 1 the ^ and $ anchors allow only one whole-string match, so
					// "$3$5$7" turns "13105551212" into "3105551212".
					return _rex.Replace(number, _rexFormat);
				}
			}
			catch {}

			// After an exception this is the filtered text, or null when the input itself was
			// null.
			return number;
		}

		/// <summary>
		/// Tests the raw string without filtering, so "(011) …" returns false, and a leading '+' is
		/// not recognised. With the UK entry, whose local prefix "0" is also the first character of
		/// "00", any number starting with 0 returns true.
		/// </summary>
		public bool HasDialPrefix(string number) {
			if(!String.IsNullOrEmpty(number)) {
				if(number.StartsWith(_intDialPrefix) || (_localDialPrefix != null && number.StartsWith(_localDialPrefix))) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the E.164/Canonical version of the given number.
		/// </summary>
		public string GetCanonicalNumber(string number, bool forceE164=false) {
			// Filtered outside the try, so a null number throws to the caller instead of producing
			// a result.
			number = FilterNumber(number);

			// Fallback answer: the filtered input, returned when the country code cannot be
			// resolved or an exception occurs. It is captured before the forceE164 step, so the
			// '+' added there is not part of this fallback.
			string result = number;

			try {
				int countryLength = 0;

				// The E.164 format requires that the number start with a '+' and have
				// a maximum of 15 digits not including the leader.
				if (forceE164 && number[0] != '+' && !HasDialPrefix(number)) {
					// Adding '+' makes the digits be read as an international number, and
					// filtering again lets the code-1 area-code step supply a missing 1. Example
					// with code 1: "3105551212" becomes "+3105551212" and then "+13105551212".
					// With forceE164 false, the same input takes the local branch below.
					number = FilterNumber("+" + number);
				}

				// number[0] throws on an empty filtered string; the catch then returns result,
				// which is also empty.
				if(number[0] == '+') {
					countryLength = 1;
				}
				else if(number.StartsWith(_intDialPrefix)) {
					// Unlike Normalize, countryLength here covers only the leader, so the country
					// digits stay in the result.
					countryLength = _intDialPrefix.Length;
				}

				// Example with code 1: "011 44 …" filters to "01144…", countryLength is 3 and code
				// 44 is found, so result becomes "+44…". Only the leader is replaced; the rest is
				// neither normalized nor checked against any pattern.
				if(countryLength > 0) {
					int countryCode = GetCountryCode(number);
					CountryInfo countryInfo = GetCountryInfo(countryCode);
					if(countryInfo != null) {
						// Runs for any known code, not only the home country, so foreign numbers
						// keep their own country digits after the '+'. An unknown code leaves
						// result as the filtered input.
						result = "+" + number.Substring(countryLength);
					}
				}
				else {
					// Assume its a local number.
					if(_localDialPrefix != null && number.StartsWith(_localDialPrefix)) {
						// With the UK entry, input such as "020…" loses its leading "0" here,
						// before "+44" is put in front.
						number = number.Substring(_localDialPrefix.Length);
					}

					// Normalize removes the optional leading 1 for code 1, so the home code is not
					// doubled. Example with code 1: "13105551212" normalizes to "3105551212", and
					// result is "+13105551212"; "3105551212" gives the same result.
					result = "+" + _countryCode + Normalize(number);
				}
			}
			catch {}

			// Returns either the canonical form built above or the filtered input; it never
			// returns null for non-null input.
			return result;
		}

		public string[] Parse(string number) {
			return null;
		}

		/// <summary>
		/// Linear scan of the whole table by numeric code. It returns the first match, or null when
		/// the code is absent, and the constructor, Normalize, GetCanonicalNumber and
		/// GetCountryName all rely on that null.
		/// </summary>
		public CountryInfo GetCountryInfo(int code) {
			for(int i = 0; i < _countries.Length; i++) {
				if(code == _countries[i].CountryCode) {
					return _countries[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null rather than throwing for an unknown code. For a duplicated code it returns
		/// the first entry's name, for example "Congo - Brazzaville" for 242.
		/// </summary>
		public string GetCountryName(int code) {
			CountryInfo country = GetCountryInfo(code);
			if(country != null) {
				return country.Name;
			}
			return null;
		}

		/// <summary>
		/// Finds the calling code at the start of a number. A number with neither '+' nor the home
		/// dial prefix is treated as local and gets the home code without any table check.
		/// </summary>
		public int GetCountryCode(string number) {
			number = FilterNumber(number);

			int length = 0;
			// An empty filtered string makes this index throw IndexOutOfRangeException. Unlike
			// Normalize and GetCanonicalNumber, this method has no catch.
			if(number[0] == '+') {
				length = 1;
			}
			else if(number.StartsWith(_intDialPrefix)) {
				// Example for code 1: "01144…" sets length to 3, so matching starts at the "44".
				length += _intDialPrefix.Length;
			}
			else {
				// Assume a local number.
				return _countryCode;
			}

			// Table order decides the winner: longer codes are tried first, so the first prefix
			// match is the longest available. Example: "+13105551212" is compared with "13105",
			// "1310", "131" and "13" without a match before the "1" entry returns 1. No other
			// entry starts with 1, so every "+1…" number resolves to 1.
			for(int i = 0; i < _countries.Length; i++) {
				// Substring throws ArgumentOutOfRangeException when fewer than Digits.Length
				// characters follow the leader. Five-digit entries come first, so "+4412" throws
				// on the first entry even though "44" would match later.
				string test = number.Substring(length, _countries[i].Digits.Length);
				if(test == _countries[i].Digits) {
					return _countries[i].CountryCode;
				}
			}

			// Returned when no entry's digits match. GetCountryInfo(-1) then yields null, because
			// no entry uses -1.
			return -1;
		}
	}
}
