/*
 * Lists one-byte sequence command codes, covering start, stop, restart and the start, data and end
 * steps of a download.
 */
namespace ZenriVel.Tray.ControllerSetup;

internal enum SequenceCommands : byte
  {
  // ReSharper disable InconsistentNaming
  cSeqStop = 0x02,
  cSeqStart = 0x01,
  cSeqDownloadStart = 0x03,
  cSeqDownLoadData = 0x04,
  cSeqDownloadEnd = 0x05,
  cSeqOnBoot = 0x06,
  cSeqTestDownLoad = 0x07,
  cSeqOnCommLoss = 0x08,
  cSeqRestart = 0x09
  }
