/*
 * Decides whether a license file in a directory fits a reference DataEncoder, and keeps the
 * accepted one. ValidateLicense either checks one file built from the reference's UserName or
 * scans a file pattern, and passes each file to EvaluateCandidate. EvaluateCandidate rejects files
 * whose payload differs from the reference's. For entries flagged IsDirty, it first fills the
 * shared key fields and then checks them through MatchesAnyKey, or compares against
 * MatchesInventory. An accepted candidate replaces the previously held one.
 */
using System.ComponentModel;
using System.IO;
using App.Configuration;
using static App.Configuration.ConfigurationRoot;

namespace Licensing;

internal partial class ComInteropLicenseProvider : LicenseProvider
{
    private bool ValidateLicense(DataEncoder reference, string directory)
    {
        // With a non-empty UserName that lacks the looked-up substring, only the single file
        // directory + separator + UserName is tried.
        if (reference.UserName.Length > 0 && reference.UserName.IndexOf(Sbs3Zra14j9dlyrbNilX.StringLookup.sAbaokOGjtD(31532)) < 0)
        {
            string licensePath = directory + Sbs3Zra14j9dlyrbNilX.StringLookup.sAbaokOGjtD(29642) + reference.UserName;
            if (!File.Exists(licensePath))
            {
                return false;
            }

            try
            {
                // A payload mismatch (null) counts as a failed license here, as does any
                // exception.
                return EvaluateCandidate(reference, licensePath) ?? false;
            }
            catch
            {
                return false;
            }
        }

        // Otherwise a pattern scan runs, using UserName itself as the pattern when it is
        // non-empty.
        string pattern = Sbs3Zra14j9dlyrbNilX.StringLookup.sAbaokOGjtD(31538);
        if (reference.UserName.Length > 0)
        {
            pattern = reference.UserName;
        }

        string[] files = Directory.GetFiles(directory, pattern);
        for (int i = 0; i < files.Length; i++)
        {
            bool? result;
            try
            {
                result = EvaluateCandidate(reference, files[i]);
            }
            catch
            {
                // A file that throws is skipped rather than ending the scan.
                continue;
            }

            // The first file whose result is not null decides the outcome, so a rejected match
            // stops the search just as an accepted one does.
            if (result.HasValue)
            {
                return result.Value;
            }
        }

        // An empty directory, or one with no matching payloads, yields false.
        return false;
    }

    // Returns null when the file's signature does not match the reference.
    private bool? EvaluateCandidate(DataEncoder reference, string licensePath)
    {
        DataEncoder candidate = new DataEncoder();
        candidate.GdVaCv5KvBZ(licensePath, reference.ShowHeader, reference);
        bool flag = true;
        // Each element is compared over the candidate's length, and any difference clears flag.
        for (int i = 0; i < candidate.Payload.FDiMWGVvrT().Length; i++)
        {
            if (candidate.Payload.FDiMWGVvrT()[i] != reference.Payload.FDiMWGVvrT()[i])
            {
                flag = false;
            }
        }

        // A payload shorter than 32 elements is rejected even if every element matched.
        if (candidate.Payload.FDiMWGVvrT().Length < 32)
        {
            flag = false;
        }

        if (!flag)
        {
            candidate.ClearItems();
            return null;
        }

        // Candidates not flagged IsDirty skip all key and inventory checks and are accepted.
        if (candidate.IsDirty)
        {
            j3Y7LlaJ3VKMhIqCHtrC.ValidationState.E63aJWKeafN(arg: false);
            // These fields must be set before MatchesAnyKey runs, because that static method reads
            // them.
            baseKey = KeyManager.GetMachineKey();
            hostKey = KeyManager.GenerateStandardKey(candidate.IsCollapsed, candidate.IsActive, candidate.IsHidden2, candidate.IsEnabled2);
            cpuKey2 = KeyManager.bffaME8pPSj(candidate.IsCollapsed, candidate.IsActive, candidate.IsHidden2, candidate.IsEnabled2);
            diskKey = KeyManager.GenerateExtendedKey(candidate.IsCollapsed, candidate.IsActive, candidate.IsHidden2, candidate.IsEnabled2);
            Emaas5YK5pm = KeyManager.CreateRawKey(candidate.IsCollapsed, candidate.IsActive, candidate.IsHidden2, candidate.IsEnabled2);
            macKey = KeyManager.v5NaM4KFamr(candidate.IsCollapsed, candidate.IsActive, candidate.IsHidden2, candidate.IsEnabled2);
            defaultKey = KeyManager.CreateSiteKey(candidate.IsCollapsed, candidate.IsActive, candidate.IsHidden2, candidate.IsEnabled2);
            cpuKey = KeyManager.CreateSignedKey(candidate.IsCollapsed, candidate.IsActive, candidate.IsHidden2, candidate.IsEnabled2);
            pHmas7QsQio = KeyManager.GetProductCode();
            // When the product code equals the looked-up value, defaultKey stands in for it in the
            // comparisons.
            if (pHmas7QsQio == Sbs3Zra14j9dlyrbNilX.StringLookup.sAbaokOGjtD(18358))
            {
                pHmas7QsQio = defaultKey;
            }

            if (candidate.CbbaSdYE6tW.Length > 0)
            {
                if (!MatchesAnyKey(candidate))
                {
                    j3Y7LlaJ3VKMhIqCHtrC.ValidationState.E63aJWKeafN(arg: true);
                    candidate.ClearItems();
                    return false;
                }
            }
            else if (candidate.Preferences == null)
            {
                j3Y7LlaJ3VKMhIqCHtrC.ValidationState.E63aJWKeafN(arg: true);
                candidate.ClearItems();
                return false;
            }
            else if (!MatchesInventory(candidate))
            {
                candidate.ClearItems();
                return false;
            }
        }

        // The previously held candidate is cleared before the new one takes its place.
        if (n1gacce38qP != null)
        {
            n1gacce38qP.ClearItems();
        }

        n1gacce38qP = candidate;
        try
        {
            // If this read fails, lastPayload keeps its old value and the candidate is still
            // accepted.
            lastPayload = yMVaSirhcyS(licensePath);
        }
        catch
        {
        }

        return true;
    }

    /// <summary>
    /// The KeyManager check runs first, then string comparisons against the nine key fields,
    /// stopping at the first match.
    /// </summary>
    private static bool MatchesAnyKey(DataEncoder candidate)
    {
        return KeyManager.CoiaMuVUixF(candidate.CbbaSdYE6tW, candidate.IsCollapsed, candidate.IsActive, candidate.IsHidden2, candidate.IsEnabled2)
            || baseKey.ToString() == candidate.CbbaSdYE6tW.ToString()
            || hostKey.ToString() == candidate.CbbaSdYE6tW.ToString()
            || cpuKey2.ToString() == candidate.CbbaSdYE6tW.ToString()
            || diskKey.ToString() == candidate.CbbaSdYE6tW.ToString()
            || Emaas5YK5pm.ToString() == candidate.CbbaSdYE6tW.ToString()
            || macKey.ToString() == candidate.CbbaSdYE6tW.ToString()
            || defaultKey.ToString() == candidate.CbbaSdYE6tW.ToString()
            || cpuKey.ToString() == candidate.CbbaSdYE6tW.ToString()
            || pHmas7QsQio.ToString() == candidate.CbbaSdYE6tW.ToString();
    }

    /// <summary>
    /// Entries are matched by position, so the same entries in another order fail; for example, 2
    /// current entries against 3 stored ones return false at once.
    /// </summary>
    private static bool MatchesInventory(DataEncoder candidate)
    {
        ConfigurationRoot.ConfigSection inventory = ConfigurationRoot.CollectInventory();
        if (inventory.FtVMRMKAh4().Count != candidate.Preferences.FtVMRMKAh4().Count)
        {
            return false;
        }

        for (int j = 0; j < inventory.FtVMRMKAh4().Count; j++)
        {
            ConfigWriter current = inventory.FtVMRMKAh4().u7xXiuEA1D(j);
            ConfigWriter stored = candidate.Preferences.FtVMRMKAh4().u7xXiuEA1D(j);
            if (current.t9cX6NDo3d() != stored.t9cX6NDo3d())
            {
                return false;
            }

            if (current.Name.Trim().ToString() != stored.Name.Trim().ToString())
            {
                return false;
            }

            for (int k = 0; k < current.t9cX6NDo3d(); k++)
            {
                // A sub-value is compared only when both sides are non-null, so a null on either
                // side passes.
                if (current.uSKaYnUp68K(k).tRKMzEVo83() != null && stored.uSKaYnUp68K(k).tRKMzEVo83() != null && current.uSKaYnUp68K(k).tRKMzEVo83().Trim().ToString() != stored.uSKaYnUp68K(k).tRKMzEVo83().Trim().ToString())
                {
                    return false;
                }
            }
        }

        return true;
    }
}
