// The caller's part of AMT network time: read the device clock, set it one hour ahead, read it again.
// Run with the AMT device stand-in listening on 127.0.0.1:16992:
//   csharp -r:src/bin/Debug/RemoteExecution.exe -r:System.Web.Services examples/amt-network-time.csx
using System.Net;

NetworkTimeService time = new NetworkTimeService("127.0.0.1:16992");
time.Credentials = new NetworkCredential("admin", "P@ssw0rd");
uint ta0, status = time.GetLowAccuracyTimeSynch(out ta0);
uint hourAhead = (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + 3600;
status = time.SetHighAccuracyTimeSynch(ta0, hourAhead, hourAhead);
status = time.GetLowAccuracyTimeSynch(out ta0);
print("device clock: " + new DateTime(1970, 1, 1).AddSeconds(ta0).ToString("u"));
foreach (string call in IAMTRemoteStack.AmtDebugForm.RecordedCalls) print(call);
