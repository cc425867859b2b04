/*
 * Caches Python script runners and the script ids prepared on them, so a model's step, import and
 * export scripts are prepared once and share an interpreter. GetScriptRunInfo and
 * GetEvaluateRunInfo read a network-access flag from the script file, fetch or create a runner
 * through GetScriptRunner, build the definition's script content, then ask the runner to prepare
 * the script and record the id or error in a ScriptRunInfo. Runners are shared per definition and
 * network flag, while run infos are stored per script object. ValidateDependencies prepares the
 * scripting model's scripts up front and turns the first recorded error into an exception. Dispose
 * releases each runner's host connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calendars;
using App.Experiments;
using Experimentation;
using DorvetecScriptHostContracts;
using System.Collections.Concurrent;
using Visuals;
using Storage;

namespace Xml
{
    /// <summary>
    /// Built either from a live ModelRun or from a fixed run mode. Each constructor sets only one
    /// of runSpace and runMode, and GetScriptRunner reads whichever is present to decide
    /// interactivity.
    /// </summary>
    internal class ScriptRunnerCache : IDisposable
    {
        private readonly ModelRun runSpace;

        public ModelRun RunSpace
        {
            get
            {
                return runSpace;
            }
        }

        /// <summary>
        /// Step-script results, keyed by script object. It is a plain Dictionary, unlike the two
        /// concurrent caches below, and a stored entry is never replaced or removed.
        /// </summary>
        private readonly Dictionary<ScriptObject, ScriptRunInfo> scriptRunInfos = [];

        /// <summary>
        /// Runners keyed by definition and network flag, so one definition can hold one runner with
        /// network access and one without. The interactive flag is not part of the key, so the call
        /// that creates the entry decides it.
        /// </summary>
        private readonly ConcurrentDictionary<(ObjectDefinition scriptingModel, bool hasNetworkingOption), ScriptRunnerInfo> scriptRunners = new();

        /// <summary>
        /// Import/export results. An entry is dropped and rebuilt once its script id no longer
        /// matches the script object's EvaluateScriptId.
        /// </summary>
        private readonly ConcurrentDictionary<ScriptObject, ScriptRunInfo> evaluateRunInfos = new();

        /// <summary>
        /// Null when the cache was built from a ModelRun. In that case the mode is read from
        /// runSpace on each runner lookup.
        /// </summary>
        private readonly ModelSession.RunMode? runMode;

        private readonly ObjectDefinition scriptingModel;

        public ScriptRunnerCache(ModelRun modelRunSpace, ObjectDefinition model)
        {
            runSpace = modelRunSpace;
            scriptingModel = model;
        }

        public ScriptRunnerCache(ModelSession.RunMode mode, ObjectDefinition model)
        {
            runMode = mode;
            scriptingModel = model;
        }

        /// <summary>
        /// Forces preparation of every script in the scripting model, which caches the results. It
        /// throws on the first script whose info carries a non-empty error, including an unresolved
        /// runner or a prepare call that threw.
        /// </summary>
        public void ValidateDependencies()
        {
            foreach (ScriptObject item in GetScriptingModel().GetScriptObjects())
            {
                var info = GetScriptRunInfo(item);
                if (!string.IsNullOrEmpty(info.ErrorMessage))
                {
                    throw new GalteZa.DorvetecRuntimeException("Failed to install package dependencies:\n" + info.ErrorMessage);
                }
            }
        }

        private ObjectDefinition GetScriptingModel()
        {
            return scriptingModel;
        }

        /// <summary>
        /// Returns the cached info for a step script, or prepares it: resolve network access from
        /// the file's options, get the runner, build the definition's content, then call
        /// PrepareStepScript. A missing runner or an exception yields id -1 plus the message, and
        /// that result is cached, so the failed script is not prepared again.
        /// </summary>
        public ScriptRunInfo GetScriptRunInfo(ScriptObject item)
        {
            if (!scriptRunInfos.TryGetValue(item, out ScriptRunInfo info))
            {
                var hasNetworkAccess = PythonVenv.ContainsNetworkAccessOption(ScriptFilePaths.GetFullPath(item, null));
                // The venv options turn the Python.NET setting and the file's own option into the
                // final flag, which selects the cached runner to use.
                var runner = GetScriptRunner(item.ParentObjDef, item.ParentObjDef.GetPythonVenv().GetOptions().GrantsNetworkAccess(item.ParentObjDef.IsPythonDotNetEnabled(), hasNetworkAccess));
                if (runner is null)
                {
                    info = new ScriptRunInfo(null, -1, "Could not resolve script runner for '" + item.ParentObjDef.Name + "'");
                }
                else
                {
                    var scriptId = default(int?);
                    string error = null;
                    try
                    {
                        var dependencyError = item.ParentObjDef.GetScriptContentBuilder().BuildContent(item.ParentObjDef.GetPythonVenv(), null);
                        // A non-empty build result is returned with a null id and is not stored,
                        // so the next call for this script builds the content again.
                        if (dependencyError != "")
                        {
                            return new ScriptRunInfo(runner, scriptId, dependencyError);
                        }
                        // The id is set only after the content build succeeded. An exception in
                        // either step lands in the catch below.
                        scriptId = runner.PrepareStepScript(ScriptFilePaths.GetFullPath(item, null));
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                        scriptId = -1;
                    }
                    info = new ScriptRunInfo(runner, scriptId, error);
                }
                scriptRunInfos[item] = info;
            }
            return info;
        }

        private IScriptRunner GetScriptRunner(ObjectDefinition definition, bool hasNetworkAccess)
        {
            var target = definition;

            // If neither the fixed mode nor the run space yields a mode, the null is treated as
            // interactive.
            var mode = runMode ?? RunSpace?.RunMode();
            bool interactive = mode is null or ModelSession.RunMode.InteractiveMode;

            // Interactive is passed on only when the mode is interactive or unknown, the
            // definition is the same object as this cache's scripting model (a reference
            // comparison), and its debugging is enabled (the runner then waits for a debugger).
            return GetScriptRunner(target, interactive && (object)definition == (object)GetScriptingModel() && definition.IsDebuggingEnabled(), hasNetworkAccess);
        }

        /// <summary>
        /// Throws before touching the cache when the script directory can't be resolved. On a miss
        /// it creates a runner through the definition's venv and stores it with its host
        /// connection. On a hit the interactive argument has no effect.
        /// </summary>
        public IScriptRunner GetScriptRunner(ObjectDefinition definition, bool interactive, bool hasNetworkAccess)
        {
            if (!definition.CanResolveScriptDirectory())
            {
                throw new GalteZa.DorvetecRuntimeException("Could not resolve the scripting directory for '"
                    + definition.Name + "' when attempting to retrieve a Python interpreter");
            }

            if (!scriptRunners.TryGetValue((definition, hasNetworkAccess), out ScriptRunnerInfo runnerInfo))
            {
                IScriptRunner runner = definition.GetPythonVenv().CreateScriptRunner(interactive, out ScriptHostConnection connection, hasNetworkAccess);
                runnerInfo = new ScriptRunnerInfo(runner, connection);
                scriptRunners[(definition, hasNetworkAccess)] = runnerInfo;
            }
            return runnerInfo.GetRunner();
        }

        public ScriptRunInfo GetEvaluateRunInfo(ScriptObject scriptObject)
        {
            // A cached entry is reused only while its script id equals the object's
            // EvaluateScriptId. For example, a cached id 3 with EvaluateScriptId 4 discards the
            // entry and prepares the script again, and a failed entry with id -1 is rebuilt
            // whenever EvaluateScriptId is not -1.
            if (!evaluateRunInfos.TryGetValue(scriptObject, out ScriptRunInfo info) || info.GetScriptId() != scriptObject.EvaluateScriptId)
            {
                evaluateRunInfos.TryRemove(scriptObject, out _);
                // Unlike the step path, the network option is found by a plain text search of the
                // whole file, so the marker matches anywhere in the file text.
                var hasNetworkAccess = File.ReadAllText(ScriptFilePaths.GetFullPath(scriptObject, null)).Contains("#option networkAccess");
                var runner = GetScriptRunner(scriptObject.ParentObjDef, scriptObject.ParentObjDef.GetPythonVenv().GetOptions().GrantsNetworkAccess(scriptObject.ParentObjDef.IsPythonDotNetEnabled(), hasNetworkAccess));
                if (runner is null)
                {
                    info = new ScriptRunInfo(null, -1, "Could not resolve script runner for '" + scriptObject.ParentObjDef.Name + "'");
                }
                else
                {
                    var scriptId = default(int?);
                    string error = null;
                    try
                    {
                        var dependencyError = scriptObject.ParentObjDef.GetScriptContentBuilder().BuildContent(scriptObject.ParentObjDef.GetPythonVenv(), null);
                        // As in GetScriptRunInfo, a dependency error is returned uncached with a
                        // null id, and the entry removed above stays removed.
                        if (dependencyError != "")
                        {
                            return new ScriptRunInfo(runner, scriptId, dependencyError);
                        }

                        // ImportScript objects are prepared as import scripts. Every other script
                        // object goes through PrepareExportScript.
                        scriptId = scriptObject is ImportScript ? runner.PrepareImportScript(ScriptFilePaths.GetFullPath(scriptObject, null)) : runner.PrepareExportScript(ScriptFilePaths.GetFullPath(scriptObject, null));
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                        scriptId = -1;
                    }
                    info = new ScriptRunInfo(runner, scriptId, error);
                }
                evaluateRunInfos[scriptObject] = info;
            }
            return info;
        }

        /// <summary>
        /// Disposes only the host connection of each cached runner and skips null connections. The
        /// runner objects and both run-info caches are left as they are.
        /// </summary>
        public void Dispose()
        {
            foreach (ScriptRunnerInfo runnerInfo in scriptRunners.Values)
            {
                runnerInfo.RunnerReference?.Dispose();
            }
        }

        /// <summary>
        /// Result of preparing one script: the runner that holds it, its id and an error message.
        /// The id is null when the content build failed and -1 when the runner was missing or
        /// preparation threw. Because this is a mutable struct, the setters change only the copy
        /// they are called on, not the value stored in a cache.
        /// </summary>
        public struct ScriptRunInfo : IEquatable<ScriptRunInfo>
        {
            private IScriptRunner runner;

            private int? scriptId;

            private string error;

            public ScriptRunInfo(IScriptRunner scriptRunner, int? id, string Error)
            {
                runner = scriptRunner;
                scriptId = id;
                error = Error;
            }

            public IScriptRunner GetRunner()
            {
                return runner;
            }

            public void SetRunner(IScriptRunner scriptRunner)
            {
                runner = scriptRunner;
            }

            public int? GetScriptId()
            {
                return scriptId;
            }

            public void SetScriptId(int? id)
            {
                scriptId = id;
            }

            public string ErrorMessage
            {
                get
                {
                    return error;
                }
                set
                {
                    error = value;
                }
            }

            /// <summary>
            /// Formats as "ScriptRunInfo { ScriptRunner = r, ScriptId = 5, Error =  }".
            /// PrintMembers always returns true, so the space before the closing brace is always
            /// added, and a null id or error prints as nothing.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder builder = new();
                builder.Append("ScriptRunInfo");
                builder.Append(" { ");
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            private bool PrintMembers(System.Text.StringBuilder builder)
            {
                builder.Append("ScriptRunner = ");
                builder.Append(GetRunner());
                builder.Append(", ScriptId = ");
                builder.Append(GetScriptId());
                builder.Append(", Error = ");
                builder.Append(ErrorMessage);
                return true;
            }

            public static bool operator !=(ScriptRunInfo left, ScriptRunInfo right)
            {
                return !(left == right);
            }

            public static bool operator ==(ScriptRunInfo left, ScriptRunInfo right)
            {
                return left.Equals(right);
            }

            /// <summary>
            /// Combines the three field hashes with a fixed multiplier, so infos that compare equal
            /// (same runner under default equality, same id, same error text) hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return (EqualityComparer<IScriptRunner>.Default.GetHashCode(runner) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(scriptId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(error);
            }

            public override bool Equals(object obj)
            {
                return obj is ScriptRunInfo && Equals((ScriptRunInfo)obj);
            }

            /// <summary>
            /// Value equality over all three fields. Two failures with the same runner, id -1 and
            /// message compare equal.
            /// </summary>
            public bool Equals(ScriptRunInfo other)
            {
                return EqualityComparer<IScriptRunner>.Default.Equals(runner, other.runner) && EqualityComparer<int?>.Default.Equals(scriptId, other.scriptId) && EqualityComparer<string>.Default.Equals(error, other.error);
            }

            public void Deconstruct(out IScriptRunner scriptRunner, out int? id, out string Error)
            {
                scriptRunner = GetRunner();
                id = GetScriptId();
                Error = ErrorMessage;
            }
        }

        /// <summary>
        /// Pairs a runner with the ScriptHostConnection returned when it was created. Dispose on
        /// the cache releases the connection, not the runner.
        /// </summary>
        private struct ScriptRunnerInfo : IEquatable<ScriptRunnerInfo>
        {
            private IScriptRunner runner;

            private ScriptHostConnection runnerReference;

            public ScriptRunnerInfo(IScriptRunner scriptRunner, ScriptHostConnection ScriptRunnerReference)
            {
                runner = scriptRunner;
                runnerReference = ScriptRunnerReference;
            }

            public IScriptRunner GetRunner()
            {
                return runner;
            }

            public void SetRunner(IScriptRunner scriptRunner)
            {
                runner = scriptRunner;
            }

            public ScriptHostConnection RunnerReference
            {
                get
                {
                    return runnerReference;
                }
                set
                {
                    runnerReference = value;
                }
            }

            public override string ToString()
            {
                System.Text.StringBuilder builder = new();
                builder.Append("ScriptRunnerInfo");
                builder.Append(" { ");
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            private bool PrintMembers(System.Text.StringBuilder builder)
            {
                builder.Append("ScriptRunner = ");
                builder.Append(GetRunner());
                builder.Append(", ScriptRunnerReference = ");
                builder.Append(RunnerReference);
                return true;
            }

            public static bool operator !=(ScriptRunnerInfo left, ScriptRunnerInfo right)
            {
                return !(left == right);
            }

            public static bool operator ==(ScriptRunnerInfo left, ScriptRunnerInfo right)
            {
                return left.Equals(right);
            }

            public override int GetHashCode()
            {
                // Uses the same field-hash combination as ScriptRunInfo, over the runner and the
                // connection.
                return EqualityComparer<IScriptRunner>.Default.GetHashCode(runner) * -1521134295 + EqualityComparer<ScriptHostConnection>.Default.GetHashCode(runnerReference);
            }

            public override bool Equals(object obj)
            {
                return obj is ScriptRunnerInfo && Equals((ScriptRunnerInfo)obj);
            }

            public bool Equals(ScriptRunnerInfo other)
            {
                return EqualityComparer<IScriptRunner>.Default.Equals(runner, other.runner) && EqualityComparer<ScriptHostConnection>.Default.Equals(runnerReference, other.runnerReference);
            }

            public void Deconstruct(out IScriptRunner scriptRunner, out ScriptHostConnection ScriptRunnerReference)
            {
                scriptRunner = GetRunner();
                ScriptRunnerReference = RunnerReference;
            }
        }
    }
}
