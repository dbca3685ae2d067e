/*
 * Verifies that a file under the application data directory exists and, when an expected version
 * is set, that its file version matches it, adding an error result to the verifier for a failure.
 * The check's unique ID is built from the relative path, so two instances with the same path
 * compare equal whatever their expected version. Check stops at the first failing step, so each
 * call adds at most one result.
 */
using ZenriVel.DotNetShared;
using ZenriVel.Tray.Shows;
using CheckCore;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ShowFileChecks
{
    internal class FileVersionCheck : ShowCheckBase
    {
        private readonly string RelativeFilePath;
        /// <summary>
        /// Optional; when null or empty only existence is checked. It is compared ordinally against
        /// the four-part form, so "1.2" never matches a file whose version is 1.2.0.0.
        /// </summary>
        public string ExpectedVersion { get; init; }

        /// <summary>
        /// The relative path also becomes the identifier part of the unique ID.
        /// </summary>
        public FileVersionCheck(string relativeFilePath) : base(CheckIDPrefix.CIDP_APP_FILE_EXISTS, relativeFilePath)
        {
            this.RelativeFilePath = relativeFilePath;
        }

        public string GetFileName()
        {
            return RelativeFilePath;
        }

        public override string Description
        {
            get
            {
                return Resources.CID_LOR_CheckCustomFileVersion + GetFileName();
            }
        }

        public override void Check(Verifier verifier)
        {
            // A null or empty directory is reported as an error and no file lookup is attempted.
            string lorPath = LORPath.Instance.GetDirectory(PathIds.AppData);
            if(string.IsNullOrEmpty(lorPath))
            {
                var result = new VResult(ResultSeverity.Error, (int)VRESULT.RES_APP_PATH_NOT_FOUND)
                {
                    Summary = Resources.RES_CANT_FIND_FILE
                };
                verifier.AddResult(result);
            }
            else
            {
                string filePath = Path.Combine(lorPath, GetFileName());
                if(!File.Exists(filePath))
                {
                    var result = new VResult(ResultSeverity.Error, (int)VRESULT.RES_CUSTOM_FILE_NOT_FOUND)
                    {
                        Summary = Resources.RES_CANT_FIND_FILE,
                        Details = filePath,
                    };
                    verifier.AddResult(result);
                }
                else
                {
                    if (!string.IsNullOrEmpty(ExpectedVersion))
                    {
                        var fvi =  FileVersionInfo.GetVersionInfo(filePath);
                        string fileVersion = new Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart).ToString();

                        if (!ExpectedVersion.Equals(fileVersion, StringComparison.Ordinal))
                        {
                            // The details list the path, the expected version and the actual
                            // version, one per line.
                            var fileDetails = new StringBuilder();
                            fileDetails.AppendLine(Resources.RDIS_CURRENT_FILE + filePath);
                            fileDetails.AppendLine(Resources.RDIS_EXPECTED_FILE_VER + ExpectedVersion);
                            fileDetails.AppendLine(Resources.RDIS_CURRENT_FILE_VER + fileVersion);

                            var result = new VResult(ResultSeverity.Error, (int)VRESULT.RES_CUSTOM_FILE_WRONG_VERSION)
                            {
                                Summary = Resources.RES_WRONG_FILE_VERSION,
                                Details = fileDetails.ToString(),
                            };
                            verifier.AddResult(result);
                        }
                    }
                }
            }
        }
    }
}
