/*
 * Decodes a candidate license payload and accepts it only if its bytes match a reference encoder
 * and, when required, it is bound to this machine. The one method first compares payload bytes.
 * When the decoded object is flagged dirty, it recomputes a set of machine keys into shared fields
 * and checks the license's key string against them. If Preferences is present and there is no key
 * string, it instead compares a freshly collected inventory entry by entry. On acceptance the
 * previously accepted encoder is cleared and replaced, and the raw bytes are kept in lastPayload.
 */
using System;
using System.Linq;
namespace Licensing {
    internal partial class ComInteropLicenseProvider : global::System.ComponentModel.LicenseProvider {
        /// <summary>
        /// Returns true only when d decodes to a payload of at least 32 bytes matching c's payload
        /// at every index and then passes the machine checks. c supplies both the ShowHeader
        /// setting and the reference payload.
        /// </summary>
        private bool ValidateLicense(App.Configuration.ConfigurationRoot.DataEncoder c, byte[] d) {
            try {
                App.Configuration.ConfigurationRoot.DataEncoder e = new App.Configuration.ConfigurationRoot.DataEncoder();
                e.MxDaCLqAfAa(d, c.ShowHeader, c);
                bool g = true;
                // The loop runs over e's payload length but indexes c's payload too, so a shorter
                // reference payload throws and ends in the outer catch. There is no early exit: g
                // just stays false after the first mismatch.
                for (int h = 0; h < e.Payload.FDiMWGVvrT().Length; h++) {
                    if (e.Payload.FDiMWGVvrT()[h]
                        != c.Payload.FDiMWGVvrT()[h]) {
                        g = false;
                    }
                }
                // The length floor applies even when every byte matched; for example, a 16-byte
                // payload identical to c's still fails here.
                if (e.Payload.FDiMWGVvrT().Length < 32) {
                    g = false;
                }
                if (g == false) {
                    // Every rejection path clears e before returning false, so a rejected decoder
                    // is never left holding decoded data.
                    e.ClearItems();
                    return false;
                }
                // When IsDirty is false, all machine checks are skipped and control falls through
                // to the acceptance block at the end.
                if (e.IsDirty == true) {
                    // Rejections caused by a key mismatch later call this again with true;
                    // rejections caused by an inventory mismatch do not.
                    j3Y7LlaJ3VKMhIqCHtrC.ValidationState.E63aJWKeafN(false);
                    // The keys are written to fields rather than locals, so they outlive this call
                    // and stay set even when the license is rejected.
                    baseKey =
                        App.Configuration.ConfigurationRoot.KeyManager.GetMachineKey();
                    // Each of these generators receives the same four flags decoded from e.
                    hostKey =
                        App.Configuration.ConfigurationRoot.KeyManager.GenerateStandardKey(
                        e.IsCollapsed, e.IsActive, e.IsHidden2, e.IsEnabled2);
                    cpuKey2 =
                        App.Configuration.ConfigurationRoot.KeyManager.bffaME8pPSj(
                        e.IsCollapsed, e.IsActive, e.IsHidden2, e.IsEnabled2);
                    diskKey =
                        App.Configuration.ConfigurationRoot.KeyManager.GenerateExtendedKey(
                        e.IsCollapsed, e.IsActive, e.IsHidden2, e.IsEnabled2);
                    Emaas5YK5pm =
                        App.Configuration.ConfigurationRoot.KeyManager.CreateRawKey(
                        e.IsCollapsed, e.IsActive, e.IsHidden2, e.IsEnabled2);
                    macKey =
                        App.Configuration.ConfigurationRoot.KeyManager.v5NaM4KFamr(
                        e.IsCollapsed, e.IsActive, e.IsHidden2, e.IsEnabled2);
                    defaultKey =
                        App.Configuration.ConfigurationRoot.KeyManager.CreateSiteKey(
                        e.IsCollapsed, e.IsActive, e.IsHidden2, e.IsEnabled2);
                    cpuKey =
                        App.Configuration.ConfigurationRoot.KeyManager.CreateSignedKey(
                        e.IsCollapsed, e.IsActive, e.IsHidden2, e.IsEnabled2);
                    pHmas7QsQio =
                        App.Configuration.ConfigurationRoot.KeyManager.GetProductCode();
                    // When the product code equals this looked-up string, defaultKey takes its
                    // place, so the final comparison below checks the site key instead.
                    if (pHmas7QsQio ==
                        Sbs3Zra14j9dlyrbNilX.StringLookup.sAbaokOGjtD(-2006637485 ^ -320600439 ^ 1686201708)) {
                        pHmas7QsQio = defaultKey;
                    }
                    // Without Preferences, only a non-empty key string can make the license pass.
                    if (e.Preferences == null) {
                        if (e.CbbaSdYE6tW.Length > 0) {
                            // The key passes if CoiaMuVUixF approves it with the four flags or its
                            // text equals any of the nine stored keys. Because || short-circuits,
                            // the string comparisons run only when CoiaMuVUixF returns false.
                            // Comparing ToString results means only the textual forms have to
                            // agree.
                            if (App.Configuration.ConfigurationRoot.KeyManager.CoiaMuVUixF(
                                e.CbbaSdYE6tW, e.IsCollapsed, e.IsActive, e.IsHidden2, e.IsEnabled2) ==
                                true ||
                                baseKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                hostKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                cpuKey2.ToString() == e.CbbaSdYE6tW.ToString() ||
                                diskKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                Emaas5YK5pm.ToString() == e.CbbaSdYE6tW.ToString() ||
                                macKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                defaultKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                cpuKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                pHmas7QsQio.ToString() == e.CbbaSdYE6tW.ToString()) {
                                // Only one accepted encoder is kept: the old one is cleared before
                                // the new one replaces it.
                                if (n1gacce38qP != null) {
                                    n1gacce38qP.ClearItems();
                                }
                                n1gacce38qP = e;
                                try {
                                    lastPayload = d;
                                }
                                catch {
                                }
                                return true;
                            }
                            j3Y7LlaJ3VKMhIqCHtrC.ValidationState.E63aJWKeafN(
                                true);
                            e.ClearItems();
                            return false;
                        }
                        else {
                            // An empty key string with no Preferences is always a rejection.
                            j3Y7LlaJ3VKMhIqCHtrC.ValidationState.E63aJWKeafN(
                                true);
                            e.ClearItems();
                            return false;
                        }
                    }
                    else {
                        // With Preferences present, a non-empty key is checked exactly as in the
                        // branch above, and the inventory comparison is skipped.
                        if (e.CbbaSdYE6tW.Length > 0) {
                            if (App.Configuration.ConfigurationRoot.KeyManager.CoiaMuVUixF(
                                e.CbbaSdYE6tW, e.IsCollapsed, e.IsActive, e.IsHidden2, e.IsEnabled2) ==
                                true ||
                                baseKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                hostKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                cpuKey2.ToString() == e.CbbaSdYE6tW.ToString() ||
                                diskKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                Emaas5YK5pm.ToString() == e.CbbaSdYE6tW.ToString() ||
                                macKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                defaultKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                cpuKey.ToString() == e.CbbaSdYE6tW.ToString() ||
                                pHmas7QsQio.ToString() == e.CbbaSdYE6tW.ToString()) {
                                if (n1gacce38qP != null) {
                                    n1gacce38qP.ClearItems();
                                }
                                n1gacce38qP = e;
                                try {
                                    lastPayload = d;
                                }
                                catch {
                                }
                                return true;
                            }
                            j3Y7LlaJ3VKMhIqCHtrC.ValidationState.E63aJWKeafN(
                                true);
                            e.ClearItems();
                            return false;
                        }
                        else {
                            // With Preferences and an empty key, the machine is instead matched by
                            // collecting its current inventory and comparing it with the stored
                            // Preferences.
                            App.Configuration.ConfigurationRoot.ConfigSection o =
                                App.Configuration.ConfigurationRoot.CollectInventory();
                            // A different number of entries rejects at once, before any entry is
                            // inspected.
                            if (o.FtVMRMKAh4().Count !=
                                e.Preferences.FtVMRMKAh4().Count) {
                                e.ClearItems();
                                return false;
                            }
                            for (int r = 0; r < o.FtVMRMKAh4().Count; r++) {
                                App.Configuration.ConfigurationRoot.ConfigWriter s =
                                    o.FtVMRMKAh4().u7xXiuEA1D(
                                        r);
                                App.Configuration.ConfigurationRoot.ConfigWriter t =
                                    e.Preferences.FtVMRMKAh4().u7xXiuEA1D(r);
                                // Each entry pair must agree on its t9cX6NDo3d count and on its
                                // trimmed Name, in the same order; a reordered inventory fails.
                                if (s.t9cX6NDo3d() != t.t9cX6NDo3d()) {
                                    e.ClearItems();
                                    return false;
                                }
                                if (s.Name.Trim().ToString() !=
                                    t.Name.Trim().ToString()) {
                                    e.ClearItems();
                                    return false;
                                }
                                // Values are compared only when both sides are non-null, so a null
                                // on either side counts as a match. Comparison is after trimming,
                                // so "abc " matches "abc".
                                for (int u = 0; u < s.t9cX6NDo3d(); u++) {
                                    if (s.uSKaYnUp68K(
                                        u).tRKMzEVo83() != null) {
                                        if (t.uSKaYnUp68K(
                                            u).tRKMzEVo83() != null) {
                                            if (s.uSKaYnUp68K(
                                                u).tRKMzEVo83().Trim().ToString() !=
                                                t.uSKaYnUp68K(
                                                    u).tRKMzEVo83().Trim().ToString()) {
                                                e.ClearItems();
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached when IsDirty was false or every inventory entry matched.
                if (n1gacce38qP != null) {
                    n1gacce38qP.ClearItems();
                }
                n1gacce38qP = e;
                try {
                    lastPayload = d;
                }
                catch {
                }
                return true;
            }
            catch (global::System.Exception) {
                // Any exception returns false, including an index error from a shorter reference
                // payload. This path does not clear e.
                return false;
            }
        }
    }
}
