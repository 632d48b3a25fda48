/*
 * Sends one ATIS weather request for an airport through the send callback, then waits up to ten
 * seconds for a matching reply that arrives through Observe. All shared state is guarded by one
 * lock. Request records the pending airport and a completion source, Observe checks incoming text
 * against that airport and completes the source, and Disconnected cancels it. A timeout puts the
 * airport into a 30-second cooldown, which refuses new requests for it and rejects replies naming
 * it. Only one request may be pending at a time.
 */
using System; using System.Collections.Generic; using System.Text.RegularExpressions; using System.Threading; using System.Threading.Tasks;
namespace NORRIDOR.Velveno.Core { internal sealed class NorridorWeatherAtis{
 private readonly object gate=new object(); private readonly Action<string> send; private readonly IWeatherClock clock; private readonly Action<string> log;
/// <summary>
/// pending and reply are always set and cleared together, and cooldowns maps an airport to the time
/// its cooldown expires.
/// </summary>
private WeatherRequest pending; private TaskCompletionSource<string> reply; private readonly Dictionary<string,DateTime> cooldowns=new Dictionary<string,DateTime>(); private DateTime sentAt;
public NorridorWeatherAtis(Action<string> send,IWeatherClock clock,Action<string> log=null){this.send=send;this.clock=clock;this.log=log??(_=>{});}
public async Task<WeatherResult> Request(WeatherRequest request,CancellationToken token){
 using(var deadlineStop=CancellationTokenSource.CreateLinkedTokenSource(token)){
 TaskCompletionSource<string> completion;Task deadline;
 // An expired cooldown entry is dropped before continuing. If send throws, the pending state is
 // undone and the deadline is cancelled, so later calls are not refused as already pending.
 lock(gate){token.ThrowIfCancellationRequested();DateTime until;if(cooldowns.TryGetValue(request.Airport,out until)&&clock.UtcNow<until){log($"NORRIDOR ATIS {request.Airport} request rejected at {clock.UtcNow:o}: cooldown until {until:o}");return new WeatherResult(WeatherOutcome.NoData,"","NORRIDOR",Unavailable);}cooldowns.Remove(request.Airport);if(pending!=null)return new WeatherResult(WeatherOutcome.ProviderError,"","NORRIDOR","ATIS already pending");pending=request;completion=reply=new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);sentAt=clock.UtcNow;deadline=clock.Delay(TimeSpan.FromSeconds(10),deadlineStop.Token);try{log($"NORRIDOR ATIS {request.Airport} send at {sentAt:o}: Qs485");send("Qs485="+request.Airport+"\n");}catch{pending=null;reply=null;deadlineStop.Cancel();throw;}}
 // The finally block clears state only while reply is still this call's source, so a newer request
 // started after a timeout keeps its own state.
 try{ await Task.WhenAny(completion.Task,deadline).ConfigureAwait(false);
  // This re-checks under the lock, so a reply that lands as the deadline fires still counts as a
  // success.
  lock(gate){token.ThrowIfCancellationRequested();if(!completion.Task.IsCompleted){cooldowns[request.Airport]=clock.UtcNow.AddSeconds(30);pending=null;reply=null;log($"NORRIDOR ATIS {request.Airport} timeout at {clock.UtcNow:o}; sent {sentAt:o}; cooldown 30s");return new WeatherResult(WeatherOutcome.Timeout,"","NORRIDOR",Unavailable);}}
  // If Disconnected cancelled the source, this await throws OperationCanceledException, which is
  // logged and rethrown with no cooldown.
  var result=await completion.Task.ConfigureAwait(false);
  // A reply containing the whole word UNAVAIL or UNAVAILABLE becomes NoData rather than Success.
  if(Regex.IsMatch(result,@"\bUNAVAIL(?:ABLE)?\b",RegexOptions.IgnoreCase))return new WeatherResult(WeatherOutcome.NoData,"","NORRIDOR","NO NORRIDOR ATIS AVAILABLE DUE TO NO FOCUSSED ZONE");
  return new WeatherResult(WeatherOutcome.Success,result,"NORRIDOR automated ATIS","Received");
 }catch(OperationCanceledException){log($"NORRIDOR ATIS {request.Airport} cancelled at {clock.UtcNow:o}; no cooldown applied");throw;}finally{deadlineStop.Cancel();lock(gate)if(reply==completion){pending=null;reply=null;}}
 }
}
private const string Unavailable="NORRIDOR ATIS temporarily unavailable; retry shortly";
/// <summary>
/// Returns true only when the value completes the pending request. The checks run in order, and the
/// first failing one is logged. For example, with "EGLL" pending, a bare "EGLL" is four characters
/// and is rejected as an echo. Accepted text has '^' turned into newlines.
/// </summary>
public bool Observe(string value){ lock(gate){
 string reason=null;
 foreach(var cooldown in cooldowns) if(clock.UtcNow<cooldown.Value && !string.IsNullOrWhiteSpace(value) && Regex.IsMatch(value,@"\b"+cooldown.Key+@"\b",RegexOptions.IgnoreCase))reason="airport "+cooldown.Key+" in retry cooldown";
 if(reason==null)if(pending==null)reason="no active request";else if(string.IsNullOrWhiteSpace(value))reason="empty response";else if(value.Length<=4)reason="request echo or short response";else if(value.Contains("<"))reason="content contains markup";else if(!Regex.IsMatch(value,@"\b"+pending.Airport+@"\b",RegexOptions.IgnoreCase))reason="wrong airport";else if(!reply.TrySetResult(value.Replace('^','\n').Trim()))reason="duplicate response";
 if(reason!=null){log($"NORRIDOR ATIS reply at {clock.UtcNow:o} rejected (pending {pending?.Airport??"none"}): {reason}");return false;}log($"NORRIDOR ATIS {pending.Airport} response at {clock.UtcNow:o}; sent {sentAt:o}; elapsed {(clock.UtcNow-sentAt).TotalSeconds:F3}s");return true;}}
/// <summary>
/// Cancelling reply makes a waiting Request throw, and clearing cooldowns lets every airport be
/// requested again at once.
/// </summary>
public void Disconnected(){ lock(gate){log($"NORRIDOR ATIS disconnected at {clock.UtcNow:o}; cancelling {pending?.Airport??"none"} and clearing cooldowns");reply?.TrySetCanceled();pending=null;reply=null;cooldowns.Clear();}}}}
