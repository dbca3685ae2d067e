/*
 * Builds a per-installation identifier string from hashed machine properties, and resolves those
 * properties through management queries. BuildFingerprint hashes up to four values, appends two
 * formatted bytes from each hash in a fixed order, and finishes with two bytes from a hash of the
 * whole string. The Resolve, Find and GetMachineName helpers each run once per process and keep
 * their answer in a static CachedFlag/CachedText pair, so an empty result from a failed lookup is
 * also kept. The Find helpers share one pattern: take a value straight from a first query's rows,
 * or else look up each collected row key in a second query.
 */
using System;

namespace App.Configuration {
    internal sealed partial class ConfigurationRoot {
        /// <summary>
        /// Obtain the Unique Identifier for this installation
        /// </summary>
        /// <returns>A uniquely generated string of letters and numbers</returns>
        internal static string BuildFingerprint(bool includeUuid, bool includeProcessorId, bool includeFullKey, bool includeFilteredValue) {
            string fingerprint = "";
            // This sets a process-wide static, so every RSACryptoServiceProvider created
            // afterwards uses the machine key store instead of the user profile store, not just
            // code in this method.
            System.Security.Cryptography.RSACryptoServiceProvider.UseMachineKeyStore = true;
            // Each section appends two formatted bytes from a hash, then a separator string. With
            // all four flags true, the result is four such sections followed by two final bytes.
            // Callers must pass the same flags every time, because any change gives a different
            // identifier on the same machine.
            if (includeUuid) {
                // Every StringLookup.Hash result here is read at index 15 or below, so Hash must
                // return at least 16 bytes or these reads throw.
                byte[] uuidHash = StringLookup.Hash(System.Text.Encoding.Unicode.GetBytes(ReadUuid()));
                fingerprint += uuidHash[3].ToString(StringLookup.Get(-416702189 ^ -416684657));
                fingerprint = fingerprint + uuidHash[11].ToString(StringLookup.Get(205712463 ^ 205695187)) + StringLookup.Get(2130922675 ^ 2130929515);
            } else {
                // When the first source is excluded, the string starts from a fixed looked-up
                // value instead of being empty. Later fallback branches hash that value, so the
                // excluded case still yields a stable, non-empty prefix.
                fingerprint = StringLookup.Get(-969571396 ^ -969554152);
            }
            if (includeProcessorId) {
                byte[] processorHash = StringLookup.Hash(System.Text.Encoding.Unicode.GetBytes(ReadProcessorId()));
                fingerprint += processorHash[3].ToString(StringLookup.Get(999564604 ^ 999580064));
                fingerprint = unchecked(fingerprint + processorHash[11].ToString(StringLookup.Get(2072183583 + 2136498505 ^ -86302476)) + StringLookup.Get(476351798 - -923200362 ^ 1399542648));
            } else {
                // Without a processor value, this section is derived from a hash of the text built
                // so far. It still adds content, but that content depends only on the earlier
                // sections.
                byte[] partialHash = StringLookup.Hash(System.Text.Encoding.Unicode.GetBytes(fingerprint));
                fingerprint += partialHash[15].ToString(StringLookup.Get(544284300 << 1 ^ 1088584068));
                fingerprint = fingerprint + partialHash[7].ToString(StringLookup.Get(-988157294 ^ -988172786)) + StringLookup.Get(-749340023 >> 6 ^ -11699150);
            }
            if (includeFullKey) {
                byte[] fullKeyHash = StringLookup.Hash(System.Text.Encoding.Unicode.GetBytes(ReadFullKey()));
                fingerprint += fullKeyHash[3].ToString(StringLookup.Get(-321549112 << 6 ^ 895710876));
                fingerprint = fingerprint + fullKeyHash[11].ToString(StringLookup.Get(unchecked(207823385 + -2000748077) ^ -1792907408)) + StringLookup.Get(235623763 ^ 235634315);
            } else {
                // This fallback reads different byte positions than the one before it, so two
                // excluded sections in a row still append different characters.
                byte[] partialHash = StringLookup.Hash(System.Text.Encoding.Unicode.GetBytes(fingerprint));
                fingerprint += partialHash[2].ToString(StringLookup.Get(615336104 ^ 615320628));
                fingerprint = fingerprint + partialHash[14].ToString(StringLookup.Get(797919036 ^ 797901728)) + StringLookup.Get(~1467853658 ^ -1467842691);
            }
            if (includeFilteredValue) {
                byte[] filteredHash = StringLookup.Hash(System.Text.Encoding.Unicode.GetBytes(FindFilteredValue()));
                fingerprint += filteredHash[3].ToString(StringLookup.Get(-1302169820 ^ -1302187080));
                fingerprint = fingerprint + filteredHash[11].ToString(StringLookup.Get(1110630523 ^ 1110615271)) + StringLookup.Get(350662955 ^ 350657267);
            } else {
                // Because each fallback hashes the accumulated string, reordering these sections
                // changes the output even when the same values are included.
                byte[] partialHash = StringLookup.Hash(System.Text.Encoding.Unicode.GetBytes(fingerprint));
                fingerprint += partialHash[1].ToString(StringLookup.Get(797919036 ^ 797901728));
                fingerprint = fingerprint + partialHash[9].ToString(StringLookup.Get(unchecked(-(-698278515)) ^ 698263279)) + StringLookup.Get(-1022930884 ^ -1022919708);
            }
            // The closing bytes come from a hash of the complete string, so a change in any
            // earlier section also changes this last part. No separator follows them.
            byte[] finalHash = StringLookup.Hash(System.Text.Encoding.Unicode.GetBytes(fingerprint));
            fingerprint += finalHash[1].ToString(StringLookup.Get(544284300 << 1 ^ 1088584068));
            fingerprint += finalHash[9].ToString(StringLookup.Get(unchecked(-(-616357957)) ^ 616342745));
            return fingerprint;
        }
        private static string ResolveFileName() {
            // The flag is set before the query runs. A failed or empty first attempt is therefore
            // never retried, and later calls return the cached empty string.
            if (!CachedFlagAlpha) {
                CachedFlagAlpha = true;
                try {
                    string fileName = string.Empty;
                    Licensing.ComInteropLicenseProvider.ManagementQuery query;
                    query = new Licensing.ComInteropLicenseProvider.ManagementQuery(StringLookup.Get(-1358952256 ^ -1358934926));
                    // Rows are scanned in the order the query returns them. The first row that
                    // yields a non-empty name and passes every check below wins.
                    foreach (Licensing.ComInteropLicenseProvider.IComPropertyBag row in query.Execute()) {
                        // This per-row catch means a row whose property access throws is skipped,
                        // and the scan goes on to the next row.
                        try {
                            if (fileName == string.Empty && row.Clone()[StringLookup.Get(unchecked(-1059832865 + 708787633) ^ -351060668)] != null && row.Clone()[StringLookup.Get(1893908765 ^ 1893893577)].GetValue() != null) {
                                fileName = row.Clone()[StringLookup.Get(unchecked(67464753 - -1452874255) ^ 1520356500)].GetValue().ToString();
                                // A name containing the looked-up substring is discarded. The
                                // checks below can also discard it, and none of them can restore
                                // it.
                                if (fileName.Length > 0 && fileName.IndexOf(StringLookup.Get(1006725861 ^ 1006710283)) >= 0) {
                                    fileName = "";
                                }
                                // This check compares the upper-cased value of a second property,
                                // so its match does not depend on letter case.
                                if (unchecked(row.Clone()[StringLookup.Get(-1274481614 - -776609753 ^ -497856245)] != null && row.Clone()[StringLookup.Get(~-123689609 ^ 123674504)].GetValue() != null && row.Clone()[StringLookup.Get(-1358161388 - 1095930309 ^ 1840893263)].GetValue().ToString().ToUpper().IndexOf(StringLookup.Get(910089473 - -1120617694 ^ 2030724297)) >= 0)) {
                                    fileName = "";
                                }
                                // A third property that equals either of two looked-up values
                                // rejects the row. Those two comparisons are exact and
                                // case-sensitive.
                                if (row.Clone()[StringLookup.Get(-10193281 ^ -10210477)] != null && row.Clone()[StringLookup.Get(-62648358 ^ -62633226)].GetValue() != null) {
                                    if (row.Clone()[StringLookup.Get(1606934006 ^ 721216873 ^ 1966833075)].GetValue().ToString() == StringLookup.Get(-1822354355 ^ 916187366 ^ -1510295071)) {
                                        fileName = "";
                                    }
                                    if (row.Clone()[StringLookup.Get(2130922675 ^ 2130905503)].GetValue().ToString() == StringLookup.Get(-165252163 ^ -165267735)) {
                                        fileName = "";
                                    }
                                }
                                if (fileName.Length == 0) {
                                    fileName = string.Empty;
                                } else {
                                    // Stops the scan at the first accepted name. A rejected row
                                    // leaves fileName empty, so the next row is still considered
                                    // by the condition above.
                                    break;
                                }
                            }
                        } catch { }
                    }
                    if (fileName == string.Empty) {
                        fileName = "";
                    }
                    CachedTextAlpha = fileName;
                    if (CachedTextAlpha.Length > 0) {
                        // Only the part after the last backslash is kept. For example,
                        // "C:\dir\tool.exe" splits into three parts, and the cached result is
                        // "tool.exe". A name with no backslash is kept whole.
                        string[] parts = CachedTextAlpha.Split(new char[] { '\\' });
                        CachedTextAlpha = parts[parts.Length - 1];
                    }
                } catch {
                    CachedTextAlpha = "";
                }
            }
            return CachedTextAlpha;
        }
        /// <summary>
        /// Follows the same pattern as ResolveFileName but with a different query and its own
        /// cache. It has one fewer rejection check, because there is no upper-cased substring test
        /// here.
        /// </summary>
        private static string ResolveAltFileName() {
            if (!CachedFlagBeta) {
                CachedFlagBeta = true;
                try {
                    string fileName = string.Empty;
                    Licensing.ComInteropLicenseProvider.ManagementQuery query;
                    query = new Licensing.ComInteropLicenseProvider.ManagementQuery(StringLookup.Get(-969571396 ^ -969554162));
                    foreach (Licensing.ComInteropLicenseProvider.IComPropertyBag row in query.Execute()) {
                        try {
                            // A row is only read while no name has been accepted. Property access
                            // errors are swallowed per row by the catch below.
                            if (fileName == string.Empty && row.Clone()[StringLookup.Get(-1645205680 ^ -1645190268)] != null && row.Clone()[StringLookup.Get(-1037648770 ^ -1037633366)].GetValue() != null) {
                                fileName = row.Clone()[StringLookup.Get(-2137215818 ^ -2137200542)].GetValue().ToString();
                                if (fileName.Length > 0 && fileName.IndexOf(StringLookup.Get(372494419 ^ 372479165)) >= 0) {
                                    fileName = "";
                                }
                                // Two exact string comparisons on one property reject the row. A
                                // missing property skips both tests, so the row is accepted.
                                if (row.Clone()[StringLookup.Get(-2006637485 ^ -320600439 ^ 1686202358)] != null && row.Clone()[StringLookup.Get(544284300 << 1 ^ 1088583732)].GetValue() != null) {
                                    if (row.Clone()[StringLookup.Get(unchecked(-2083364681 + 596248623) ^ -1487131190)].GetValue().ToString() == StringLookup.Get(~1467853658 ^ -1467870737)) {
                                        fileName = "";
                                    }
                                    if (row.Clone()[StringLookup.Get(unchecked(207823385 + -2000748077) ^ -1792907584)].GetValue().ToString() == StringLookup.Get(~53595807 ^ -53578700)) {
                                        fileName = "";
                                    }
                                }
                                if (fileName.Length == 0) {
                                    fileName = string.Empty;
                                } else {
                                    break;
                                }
                            }
                        } catch { }
                    }
                    if (fileName == string.Empty) {
                        fileName = "";
                    }
                    CachedTextBeta = fileName;
                    if (CachedTextBeta.Length > 0) {
                        // As in ResolveFileName, only the last backslash-separated segment is
                        // cached.
                        string[] parts = CachedTextBeta.Split(new char[] { '\\' });
                        CachedTextBeta = parts[parts.Length - 1];
                    }
                } catch {
                    CachedTextBeta = "";
                }
            }
            return CachedTextBeta;
        }
        /// <summary>
        /// Phase one accepts a direct value from the first query's rows. Phase two looks up every
        /// collected row key in a second query. The first value found in either phase is trimmed,
        /// cached and returned; otherwise the empty string is cached.
        /// </summary>
        private static string FindFirstValue() {
            if (CachedFlagGamma) {
                return CachedTextGamma;
            } else {
                CachedFlagGamma = true;
                try {
                    System.Collections.ArrayList candidateKeys = new System.Collections.ArrayList();
                    Licensing.ComInteropLicenseProvider.ManagementQuery query;
                    Licensing.ComInteropLicenseProvider.QueryRowList detailRows;
                    query = new Licensing.ComInteropLicenseProvider.ManagementQuery(StringLookup.Get(-1569123336 ^ -1569106280));
                    foreach (Licensing.ComInteropLicenseProvider.IComPropertyBag row in query.Execute()) {
                        // A row is considered only if two properties are present and one of them
                        // differs from both of two looked-up values.
                        if (row[StringLookup.Get(-1645205680 ^ -1645190450)] != null && row[StringLookup.Get(1116963402 << 6 ^ -1528768596)] != null && row[StringLookup.Get(~1783985079 ^ -1783969436)].ToString() != StringLookup.Get(-1067732795 ^ -1067715185) && row[StringLookup.Get(166670571 >> 1 ^ 83352921)].ToString() != StringLookup.Get(unchecked(-(913959160)) ^ -913943972)) {
                            bool accepted = true;
                            // A matching value in this property vetoes the row. A vetoed row
                            // neither supplies a value nor adds its key for the second phase.
                            if (row[StringLookup.Get(1243163813 ^ 1243179429)] != null && row[StringLookup.Get(-1822354355 ^ 916187366 ^ -1510295125)].ToString() == StringLookup.Get(-416702189 ^ -416684895)) {
                                accepted = false;
                            }
                            if (accepted) {
                                if (row[StringLookup.Get(unchecked(-(-1406531437)) ^ 1406513849)] != null) {
                                    object value = row[StringLookup.Get(1162463697 ^ 1162447877)];
                                    // The value is accepted only if it is not blank after trimming
                                    // and does not start with character 31, the ASCII unit
                                    // separator control character. A rejected value falls through,
                                    // and the row's key goes to the second phase.
                                    if (value != null && !(value.ToString().Trim() == string.Empty) && value.ToString()[0] != System.Convert.ToChar(31)) {
                                        CachedTextGamma = value.ToString().Trim();
                                        return CachedTextGamma;
                                    }
                                }
                                // Keys are kept in row order, so the second phase tries them in
                                // the same order as the first query returned them.
                                candidateKeys.Add(row[StringLookup.Get(205712463 ^ 205695441)].ToString());
                            }
                        }
                    }
                    Licensing.ComInteropLicenseProvider.ManagementQuery detailQuery = new Licensing.ComInteropLicenseProvider.ManagementQuery(StringLookup.Get(unchecked(-(913959160)) ^ -913943816));
                    // The detail query runs once, and its rows are then scanned again for every
                    // candidate key.
                    detailRows = detailQuery.Execute();
                    foreach (string candidateKey in candidateKeys) {
                        foreach (Licensing.ComInteropLicenseProvider.IComPropertyBag detailRow in detailRows) {
                            // The key comparison is exact and case-sensitive. The first detail row
                            // matching the key decides the outcome for that key.
                            if (detailRow[StringLookup.Get(205712463 ^ 205695609)] != null && detailRow[StringLookup.Get(-1412057956 >> 3 ^ -176492379)].ToString() == candidateKey && detailRow[StringLookup.Get(unchecked(-(913959160)) ^ -913943844)] != null) {
                                object detailValue = detailRow[StringLookup.Get(-894851554 ^ -894835766)];
                                if (detailValue == null || detailValue.ToString() == string.Empty || detailValue.ToString()[0] == System.Convert.ToChar(31)) {
                                    // An unusable value on the matching detail row abandons this
                                    // key only. The break leaves the inner loop, and the next
                                    // candidate key is tried.
                                    break;
                                }
                                // Unlike phase one, this value also has a looked-up substring
                                // removed after trimming. Phase-one and phase-two results can
                                // therefore be formatted differently.
                                CachedTextGamma = detailValue.ToString().Trim().Replace(StringLookup.Get(unchecked(-(-1873487580)) ^ 1873489874), "");
                                return CachedTextGamma;
                            }
                        }
                    }
                } catch {
                    // Any exception in either query leaves an empty cached value, and the flag
                    // stays set, so the lookup is not attempted again.
                    CachedTextGamma = "";
                }
            }
            // Reached when no candidate yields a value or after an exception. Either way the
            // cached and returned result is empty.
            CachedTextGamma = "";
            return "";
        }
        /// <summary>
        /// Follows the same two-phase pattern as FindFirstValue, with its own queries and cache. It
        /// adds one more rejection test based on upper-cased text. BuildFingerprint hashes its
        /// result when includeFilteredValue is true.
        /// </summary>
        private static string FindFilteredValue() {
            if (CachedFlagDelta) {
                return CachedTextDelta;
            } else {
                CachedFlagDelta = true;
                try {
                    System.Collections.ArrayList candidateKeys = new System.Collections.ArrayList();
                    Licensing.ComInteropLicenseProvider.ManagementQuery query;
                    Licensing.ComInteropLicenseProvider.QueryRowList detailRows;
                    query = new Licensing.ComInteropLicenseProvider.ManagementQuery(StringLookup.Get(unchecked(-1059832865 + 708787633) ^ -351060752));
                    foreach (Licensing.ComInteropLicenseProvider.IComPropertyBag row in query.Execute()) {
                        if (unchecked(row[StringLookup.Get(-(-698278515) ^ 698263533)] != null && row[StringLookup.Get(615336104 ^ 615320964)] != null && row[StringLookup.Get(1162463697 ^ 1162448125)].ToString() != StringLookup.Get(797919036 ^ 797901430) && row[StringLookup.Get(1178752158 ^ 1178735026)].ToString() != StringLookup.Get(476351798 - -923200362 ^ 1399537140))) {
                            bool accepted = true;
                            // An exact match of this property vetoes the row before the text test
                            // below is applied.
                            if (row[StringLookup.Get(-706740603 ^ -706757755)] != null && row[StringLookup.Get(-1412057956 >> 3 ^ -176491629)].ToString() == StringLookup.Get(1098381737 ^ 1098365979)) {
                                accepted = false;
                            }
                            if (accepted && row[StringLookup.Get(45555859 ^ 45573523)] != null) {
                                // The property is upper-cased before searching, so both substring
                                // tests ignore letter case. A row containing either looked-up
                                // substring is rejected.
                                string upperText = row[StringLookup.Get(unchecked(518221773 - -842158721) ^ 1360365390)].ToString().ToUpper();
                                if (upperText.IndexOf(StringLookup.Get(unchecked(67464753 - -1452874255) ^ 1520356864)) >= 0 || upperText.IndexOf(StringLookup.Get(544284300 << 1 ^ 1088584512)) >= 0) {
                                    accepted = false;
                                }
                            }
                            if (accepted) {
                                if (row[StringLookup.Get(-1058325860 ^ -1058308280)] != null) {
                                    object value = row[StringLookup.Get(unchecked(-(-1406531437)) ^ 1406513849)];
                                    // A blank value, or one starting with the unit separator
                                    // (character 31), is not taken. The row's key is still added
                                    // for the detail lookup.
                                    if (value != null && !(value.ToString().Trim() == string.Empty) && value.ToString()[0] != System.Convert.ToChar(31)) {
                                        CachedTextDelta = value.ToString().Trim();
                                        return CachedTextDelta;
                                    }
                                }
                                candidateKeys.Add(row[StringLookup.Get(615336104 ^ 615320886)].ToString());
                            }
                        }
                    }
                    Licensing.ComInteropLicenseProvider.ManagementQuery detailQuery = new Licensing.ComInteropLicenseProvider.ManagementQuery(StringLookup.Get(unchecked(-(-616357957)) ^ 616342965));
                    detailRows = detailQuery.Execute();
                    foreach (string candidateKey in candidateKeys) {
                        foreach (Licensing.ComInteropLicenseProvider.IComPropertyBag detailRow in detailRows) {
                            // Detail rows are matched to candidate keys by exact string equality,
                            // and only the first matching detail row is used for each key.
                            if (detailRow[StringLookup.Get(unchecked(-(-1873487580)) ^ 1873502442)] != null && detailRow[StringLookup.Get(166670571 >> 1 ^ 83353155)].ToString() == candidateKey && detailRow[StringLookup.Get(-1503497163 ^ -1503514143)] != null) {
                                object detailValue = detailRow[StringLookup.Get(1006725861 ^ 1006710577)];
                                // An empty or control-prefixed detail value sends the scan to the
                                // next candidate key instead of the next detail row.
                                if (detailValue == null || detailValue.ToString() == string.Empty || detailValue.ToString()[0] == System.Convert.ToChar(31)) {
                                    break;
                                }
                                // The returned value is trimmed and then has a looked-up substring
                                // removed, which matches phase two of FindFirstValue.
                                CachedTextDelta = detailValue.ToString().Trim().Replace(StringLookup.Get(-615630299 << 4 ^ -1260147874), "");
                                return CachedTextDelta;
                            }
                        }
                    }
                } catch {
                    CachedTextDelta = "";
                }
            }
            // With no usable value, the cached result is empty. Because BuildFingerprint hashes
            // this empty text, the section stays stable on a machine where the lookup finds
            // nothing.
            CachedTextDelta = "";
            return "";
        }
        private static string GetMachineName() {
            // This is a once-per-process cache. An exception from GetComputerName is replaced by a
            // fixed looked-up fallback name, not an empty string.
            if (!CachedFlagEpsilon) {
                CachedFlagEpsilon = true;
                try {
                    CachedTextEpsilon = ConfigurationRoot.MachineInfo.GetComputerName();
                } catch {
                    // The fallback is cached with the flag already set, so the real name is never
                    // read later in the same process.
                    CachedTextEpsilon = StringLookup.Get(-702024547 ^ 578456475 ^ -195217048);
                }
            }
            return CachedTextEpsilon;
        }
        /// <summary>
        /// A reduced form of the two-phase pattern: it never takes a value from the first query
        /// directly. Every accepted row only adds its key, and the result always comes from the
        /// detail query.
        /// </summary>
        private static string FindMatchingValue() {
            if (CachedFlagZeta) {
                return CachedTextZeta;
            } else {
                CachedFlagZeta = true;
                try {
                    System.Collections.ArrayList candidateKeys = new System.Collections.ArrayList();
                    Licensing.ComInteropLicenseProvider.QueryRowList detailRows;
                    foreach (Licensing.ComInteropLicenseProvider.IComPropertyBag row in new Licensing.ComInteropLicenseProvider.ManagementQuery(StringLookup.Get(~1467853658 ^ -1467870779)).Execute()) {
                        // There is no veto or text filter here. Every row with both properties
                        // present and a value outside the two excluded strings becomes a
                        // candidate.
                        if (row[StringLookup.Get(unchecked(-2083364681 + 596248623) ^ -1487131272)] != null && row[StringLookup.Get(2060766243 ^ 2060749071)] != null && row[StringLookup.Get(-1273723939 ^ -1273706767)].ToString() != StringLookup.Get(1110630523 ^ 1110615345) && row[StringLookup.Get(-693070532 << 1 ^ -1386123436)].ToString() != StringLookup.Get(-1581555754 ^ 1116476230 ^ -482932284)) {
                            candidateKeys.Add(row[StringLookup.Get(-344389601 ^ -344371839)].ToString());
                        }
                    }
                    // The detail rows are fetched once and then scanned in full for each candidate
                    // key, in key order.
                    detailRows = new Licensing.ComInteropLicenseProvider.ManagementQuery(StringLookup.Get(-1302169820 ^ -1302187308)).Execute();
                    foreach (string candidateKey in candidateKeys) {
                        foreach (Licensing.ComInteropLicenseProvider.IComPropertyBag detailRow in detailRows) {
                            if (detailRow[StringLookup.Get(615336104 ^ 615321246)] != null && detailRow[StringLookup.Get(~-1386809184 ^ 1386824041)].ToString() == candidateKey && detailRow[StringLookup.Get(unchecked(2035697063 + 775578143) ^ -1483677166)] != null) {
                                object detailValue = detailRow[StringLookup.Get(-1067732795 ^ -1067715311)];
                                // An unusable value moves on to the next candidate key, as in the
                                // other Find helpers.
                                if (detailValue == null || detailValue.ToString() == string.Empty || detailValue.ToString()[0] == System.Convert.ToChar(31)) {
                                    break;
                                }
                                // The value is only trimmed here, with no substring removal. This
                                // is the one Find helper whose detail value is returned exactly as
                                // trimmed.
                                CachedTextZeta = detailValue.ToString().Trim();
                                return CachedTextZeta;
                            }
                        }
                    }
                } catch {
                    CachedTextZeta = "";
                }
            }
            // Either no candidate matched or a query threw. The cached and returned value is then
            // empty, and it stays empty for the rest of the process.
            CachedTextZeta = "";
            return "";
        }
    }
}
