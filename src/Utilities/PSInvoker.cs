namespace LormeRia.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.PowerShell;

    /// <summary>
    /// Runs Windows PowerShell in process. Each call runs on a worker thread with a PowerShell
    /// instance of its own and execution policy Bypass; the callbacks come on that thread.
    /// </summary>
    public sealed class PSInvoker
    {
        private static readonly PSInvoker instance = new PSInvoker();

        private int _activeCalls;

        private PSInvoker()
        {
        }

        public static PSInvoker Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// True while any call runs.
        /// </summary>
        public bool IsActive
        {
            get { return Thread.VolatileRead(ref this._activeCalls) > 0; }
        }

        /// <summary>
        /// done gets the script's output as the console would show it, followed by its errors.
        /// </summary>
        public void TestScriptAsync(string script, Action<string> done)
        {
            if (string.IsNullOrWhiteSpace(script))
            {
                done("The script is empty.");
                return;
            }

            this.InvokeAsync(
                ps => string.Join(Environment.NewLine,
                    ps.AddScript(script).AddCommand("Out-String").Invoke().Select(o => o.ToString().TrimEnd())
                        .Concat(Errors(ps))),
                e => e.Message,
                done);
        }

        /// <summary>
        /// done gets whether the condition's output is true in PowerShell's sense, followed by its
        /// errors.
        /// </summary>
        public void TestConditionAsync(string code, Action<string> done)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                done("The condition is empty.");
                return;
            }

            this.InvokeAsync(
                ps =>
                {
                    Collection<PSObject> output = ps.AddScript(code).Invoke();
                    bool result = LanguagePrimitives.IsTrue(output.Count == 1 ? output[0] : (object)output.ToArray());
                    return string.Join(Environment.NewLine, new[] { "Condition result: " + result }.Concat(Errors(ps)));
                },
                e => e.Message,
                done);
        }

        /// <summary>
        /// done gets the command's output; a command that throws gives an empty collection.
        /// </summary>
        public void RunPScommandAsync(string command, Action<Collection<PSObject>> done)
        {
            this.InvokeAsync(ps => ps.AddScript(command).Invoke(), e => new Collection<PSObject>(), done);
        }

        /// <summary>
        /// Runs the script file with the parameters. Each output object goes to dataAdded as it
        /// arrives and each error record to errorAdded; completed is called at the end, also after
        /// a failure.
        /// </summary>
        public void RunScriptAsync(string file, Dictionary<string, object> parameters, Action<PSObject> dataAdded,
            Action completed, EventHandler<DataAddedEventArgs> errorAdded)
        {
            this.InvokeAsync(
                ps =>
                {
                    ps.AddCommand(file);
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        ps.AddParameter(parameter.Key, parameter.Value);
                    }

                    using (PSDataCollection<PSObject> output = new PSDataCollection<PSObject>())
                    {
                        output.DataAdded += (sender, e) => dataAdded(output[e.Index]);
                        ps.Streams.Error.DataAdded += errorAdded;
                        ps.Invoke(null, output);
                    }
                    return true;
                },
                e => false,
                result => completed());
        }

        private static IEnumerable<string> Errors(PowerShell ps)
        {
            return ps.Streams.Error.Select(error => "Error: " + error);
        }

        private void InvokeAsync<T>(Func<PowerShell, T> invoke, Func<Exception, T> failed, Action<T> done)
        {
            Interlocked.Increment(ref this._activeCalls);
            Task.Run(() =>
            {
                try
                {
                    T result;
                    try
                    {
                        InitialSessionState state = InitialSessionState.CreateDefault();
                        state.ExecutionPolicy = ExecutionPolicy.Bypass;
                        using (PowerShell ps = PowerShell.Create(state))
                        {
                            result = invoke(ps);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracing.Instance.Logger.TraceException(e, "PowerShell invocation failed");
                        result = failed(e);
                    }
                    done(result);
                }
                catch (Exception e)
                {
                    Tracing.Instance.Logger.TraceException(e, "PowerShell callback failed");
                }
                finally
                {
                    Interlocked.Decrement(ref this._activeCalls);
                }
            });
        }
    }
}
