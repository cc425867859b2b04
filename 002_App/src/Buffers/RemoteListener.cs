/*
 * Carries object calls between this listener and a peer listener over an IMessageChannel.
 * ProcessMessages reads one message at a time and dispatches on its first int. Incoming method
 * calls and events run on the thread pool and send their own replies, while replies complete the
 * tasks that AwaitCallResponse and InvokeRemoteEvent block on. Values are encoded by
 * PutValueIntoBuffer and decoded by ReadObject as a 2-byte type code plus payload. Local objects
 * cross as ids held in _localRegisteredObjects, and the peer's ids become proxies kept weakly in
 * _localRegisteredObjectProxies. A returned Task finishes later through a completion event, and a
 * reference-drop message releases an id.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
// ReSharper disable All

namespace Buffers
{
    // object marshalling
    internal partial class RemoteListener : IDisposable
    {
        #region Private data
        /// <summary>
        /// Minimum size requested from the shared pool for every receive buffer and every reply
        /// buffer.
        /// </summary>
        private const int DefaultIOBufferSize = 1024 * 1024;
        /// <summary>
        /// Largest array length sent inline; PutValueIntoBuffer and ReadObject both throw
        /// InvalidOperationException for longer arrays.
        /// </summary>
        private const int DefaultInlineArrayLimit = 128;
        /// <summary>
        /// Counted in ints, because outgoing calls, events and drops rent from
        /// MemoryPool&lt;int&gt;, so each of those buffers holds at least 1 MiB of bytes.
        /// </summary>
        private const int DefaultCallPayloadSize = 262144;
        /// <summary>
        /// A method-call header is six ints (kind, call id, object id, arg count, output size,
        /// method name id), 6 * 4 = 24 bytes. ReceiveMessage takes the argument bytes from offset
        /// 24.
        /// </summary>
        private const int NamedCallStackHeaderSize = 24;
        /// <summary>
        /// An event header is four ints (kind, call id, object id, event id), 4 * 4 = 16 bytes.
        /// </summary>
        private const int RemoteEventHeaderSize = 16;
        /// <summary>
        /// Type codes used next to System.TypeCode values: one for inline arrays and one for
        /// references to objects that the receiving side owns. Writer and reader must use the same
        /// values.
        /// </summary>
        private const ushort ArrayTypeCode = 8193;
        private const ushort RemoteObjectTypeCode = 4097;
        private readonly IMessageChannel _messageQueue;
        /// <summary>
        /// Tried first when ReadObject needs a proxy for a peer object id. A null result falls back
        /// to the built-in proxy kinds.
        /// </summary>
        private readonly Func<Type, RemoteListener, int, object?>? _createRemoteObjectProxy;
        /// <summary>
        /// Tried first when a CallHandler is needed for a local type. A missing factory or a null
        /// result falls back to LocalMethodInvoker.
        /// </summary>
        private readonly Func<Type, CallHandler?>? _resolveObjectMethodCaller;
        /// <summary>
        /// Assemblies whose types may cross the wire. IsSmartType accepts every type from them, and
        /// ReadObject searches them first when it resolves received interface names.
        /// </summary>
        private readonly Assembly[] _validInterfaceAssemblies;
        private readonly Func<object, IDisposable?>? _invokingDelegateFunc;
        private object? _localObject;
        private string _name = string.Empty;
        /// <summary>
        /// Event id that marks a task-completion event. HandleTaskCompletion sends it, and the
        /// RemoteEvent handler checks for it before completing a ProxyTask.
        /// </summary>
        private const int LocalObjectId = -100;
        /// <summary>
        /// Doubles as the method name id of the root-object request. Object id 0 together with this
        /// value makes the receiver return Context.
        /// </summary>
        private const int NoReturnVal = -1;
        /// <summary>
        /// Static, so SetLoggingEnabled switches tracing on or off for every listener in the
        /// process.
        /// </summary>
        private static bool _debugOutput = false;

        /// <summary>
        /// Non-generic interfaces that IsSmartType accepts whatever assembly the value comes from.
        /// </summary>
        private static readonly Type[] _wellKnownAnonymousTypes =
        {
            typeof(IDisposable),
            typeof(System.Collections.IEnumerable),
            typeof(System.Collections.IEnumerator),
            typeof(System.Collections.IDictionary),
            typeof(System.Collections.ICollection),
            typeof(System.Collections.IList)
        };

        /// <summary>
        /// Generic definitions that IsSmartType accepts when every type argument is accepted as
        /// well.
        /// </summary>
        private static readonly Type[] _wellKnownGenericTypes =
        {
            typeof(IEnumerable<>),
            typeof(IEnumerator<>),
            typeof(IDictionary<,>),
            typeof(ICollection<>),
            typeof(IList<>),
            typeof(KeyValuePair<,>)
        };

        /// <summary>
        /// Assemblies searched after _validInterfaceAssemblies when ReadObject turns a received
        /// interface name back into a Type.
        /// </summary>
        private static readonly Assembly[] _wellKnownAssemblies =
            _wellKnownAnonymousTypes.Select(eu => eu.Assembly)
                .Concat(_wellKnownGenericTypes.Select(eu => eu.Assembly))
                .Distinct()
                .ToArray();

        /// <summary>
        /// Suffix for the names of emitted combined types. Interlocked.Increment returns 2 for the
        /// first one.
        /// </summary>
        private static int _typeInterlockCounter = 1;

        /// <summary>
        /// Created on the first multi-interface type and shared by all listeners. It and _typeCache
        /// are only touched under _typeLockObject.
        /// </summary>
        private static ModuleBuilder? _typeModule;
        private static readonly object _typeLockObject = new();
        /// <summary>
        /// Keyed by the sorted, "::"-joined names of the combined interfaces, so the same set in
        /// any order maps to one emitted type.
        /// </summary>
        private static readonly Dictionary<string, Type> _typeCache = new();

        private readonly CallTable _callTable = new();

        private readonly object _serverCallerListLockObject = new();
        /// <summary>
        /// One CallHandler per concrete type, guarded by its own lock because calls are handled on
        /// concurrent thread-pool tasks.
        /// </summary>
        private readonly Dictionary<Type, CallHandler> _serverCallerList = new();

        private readonly object _serverCallerTypesListLockObject = new();
        /// <summary>
        /// Filtered interface list per concrete type, guarded by its own lock.
        /// </summary>
        private readonly Dictionary<Type, Type[]> _serverCallerTypesList = new();

        /// <summary>
        /// Ids for local objects. Interlocked.Increment makes the first id 101, which keeps it
        /// clear of 0, the null and root id.
        /// </summary>
        private int _nextObjId = 100;
        /// <summary>
        /// Call ids for outgoing messages; the first one is 11.
        /// </summary>
        private int _nextMethodCallId = 10;
        /// <summary>
        /// Cancelled by Dispose, which ends ProcessMessages and the timeout delays of pending
        /// waits.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        /// <summary>
        /// Strong references to local objects handed out by id. They stay alive until a
        /// reference-drop message (kind 6) removes them.
        /// </summary>
        private readonly ConcurrentDictionary<int, object> _localRegisteredObjects = new();
        /// <summary>
        /// Reverse lookup by reference identity, so two distinct objects that compare equal keep
        /// separate ids.
        /// </summary>
        private readonly ConcurrentDictionary<object, int> _reverseLocalRegisteredObjects = new(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Proxies for objects the peer owns, keyed by the peer's id. The reference is weak, so an
        /// unused proxy can be collected; ReadObject then builds a new proxy for that id.
        /// </summary>
        private readonly ConcurrentDictionary<int, WeakReference> _localRegisteredObjectProxies = new();

        /// <summary>
        /// Outstanding method calls: call id mapped to the expected return type and to the task
        /// that ReceiveMessage completes on a reply of kind 2 or 5.
        /// </summary>
        private readonly ConcurrentDictionary<int, (Type, TaskCompletionSource<object?>)> _methodCalls = new();

        /// <summary>
        /// Outstanding event calls, completed by a reply of kind 4.
        /// </summary>
        private readonly ConcurrentDictionary<int, TaskCompletionSource<object?>> _eventCalls = new();

        /// <summary>
        /// Applies separately to each blocking wait in AwaitCallResponse and InvokeRemoteEvent.
        /// </summary>
        private TimeSpan _messageResponseTimeout = TimeSpan.FromMinutes(15);
        #endregion

        #region Constructor and class methods
        /// <summary>
        /// Stores only the channel and the optional callbacks; nothing is read or sent until Serve
        /// or ProcessMessages runs. A null assembly list becomes empty, so IsSmartType then accepts
        /// only object, void, string, enums, primitives and the well-known interfaces.
        /// </summary>
        public RemoteListener(
            IMessageChannel y,
            Func<Type, /* expected type param */
                 RemoteListener,
                 int, /* object ID on this side */
                 object?>? createRemoteObjectProxy = null,
            Func<Type, /* object type */
                 CallHandler?>? resolveObjectMethodCaller = null,
            Assembly[]? validInterfaceAssemblies = null,
            Func<object,
                IDisposable?>? invokingDelegateFunc = null)
        {
            _messageQueue = y;
            _createRemoteObjectProxy = createRemoteObjectProxy;
            _resolveObjectMethodCaller = resolveObjectMethodCaller;
            _validInterfaceAssemblies = validInterfaceAssemblies ?? Array.Empty<Assembly>();
            _invokingDelegateFunc = invokingDelegateFunc;

            Console.WriteLine($"Listener running on .NET version {Environment.Version} (CLR {RuntimeInformation.FrameworkDescription})");
        }

        /// <summary>
        /// This label prefixes every DebugTrace line, which tells listeners apart in shared console
        /// output.
        /// </summary>
        public string GetLabel()
        {
            return _name;
        }

        public void SetLabel(string value)
        {
            _name = value;
        }
        #endregion

        #region Public methods
        internal CallTable GetCallRegistry()
        {
            return _callTable;
        }

        /// <summary>
        /// The root object returned for a request with object id 0; Serve sets it before it starts
        /// reading.
        /// </summary>
        public object? Context
        {
            get => _localObject;
            set => _localObject = value;
        }

        /// <summary>
        /// Cancelling stops the receive loop at its next check and ends the timeout delays, so
        /// blocked AwaitCallResponse and InvokeRemoteEvent calls throw TimeoutException. The
        /// channel is disposed only if it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            (_messageQueue as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Blocks the calling thread: it sets the root object, waits for the peer to connect, then
        /// runs the receive loop until cancellation or a failed receive.
        /// </summary>
        public void Serve(object localObject)
        {
            Context = localObject;
            _messageQueue.WaitForConnection();

            ProcessMessages();
        }

        /// <summary>
        /// Calls and events are handed to the thread pool by ReceiveMessage, so this loop keeps
        /// reading, and it can deliver replies that those handlers are themselves waiting for. A
        /// false result ends the loop.
        /// </summary>
        public void ProcessMessages()
        {
            while (!_cts.IsCancellationRequested)
            {
                if (!ReceiveMessage())
                {
                    Console.WriteLine("Did not receive message. Closing.");
                    return;
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns whatever the invokingDelegateFunc callback builds for the object, or null when
        /// no callback was supplied.
        /// </summary>
        internal IDisposable? CreateDisposable(object localObject)
        {
            return _invokingDelegateFunc?.Invoke(localObject);
        }

        /// <summary>
        /// Example result "32760/32767|1000/1000": available and maximum worker threads, then
        /// available and maximum completion-port threads.
        /// </summary>
        private static string GetThreadPoolUtilizationInfo()
        {
            ThreadPool.GetAvailableThreads(out int availableWorkerThreads, out int availableCompletionPortThreads);

            ThreadPool.GetMaxThreads(out int maxWorkerThreads, out int maxCompletionPortThreads);

            return $"{availableWorkerThreads}/{maxWorkerThreads}|{availableCompletionPortThreads}/{maxCompletionPortThreads}";
        }

        public static bool IsLoggingEnabled()
        {
            return _debugOutput;
        }

        public static void SetLoggingEnabled(bool value)
        {
            _debugOutput = value;
        }

        /// <summary>
        /// Each line carries the label, the UTC minutes:seconds.milliseconds and the thread-pool
        /// figures.
        /// </summary>
        private void DebugTrace(string s)
        {
            if (!IsLoggingEnabled())
                return;
            Console.WriteLine($"[{GetLabel()}] [{DateTime.UtcNow:mm:ss.fff}] [{GetThreadPoolUtilizationInfo()}] {s}");
        }

        /// <summary>
        /// Reads one message into a pooled buffer and switches on its first int: 1 method call, 3
        /// event, 6 reference drop, 2 call return, 5 call exception, 4 event return. Returns false
        /// on a zero-length read or an unknown kind, which stops ProcessMessages.
        /// </summary>
        private bool ReceiveMessage()
        {
            // The buffer returns to the pool when this method exits, which can happen before the
            // background tasks run. Their bytes are therefore copied out with ToArray.
            using var messageRentedMemory = MemoryPool<byte>.Shared.Rent(DefaultIOBufferSize);
            var messageMemory = messageRentedMemory.Memory;
            var messageSpan = messageMemory.Span;

            var len = _messageQueue.GetMessage(
                messageSpan,
                _cts.Token);
            if (len == 0)
                return false;

            // Sync call
            var s = messageSpan.Slice(0, len);
            // Header ints are read in place, so the message must be at least as long as the header
            // its kind uses.
            var typeIds = MemoryMarshal.Cast<byte, int>(s);
            if (typeIds[0] == 1)
            {
                // Slot 2 holds the target object id that InvokeRemote writes, here named methodId.
                var id = typeIds[1];
                var methodId = typeIds[2];
                var argCount = typeIds[3];
                var outputSize = typeIds[4];
                var methodNameId = typeIds[5];

                var methodName = s[24..].ToArray();

                DebugTrace($"MethodCall for call {id}, object {methodId}, method {methodNameId}");

                var mci = new CallHeader(argCount, outputSize, methodNameId);

                DebugTrace($"Before handling MethodCall for call {id}, object {methodId}, method {methodNameId}");

                // Runs off the receive thread so a call that itself calls the peer and waits does
                // not stop the loop from reading that reply. Replies can leave in a different
                // order from the calls; the call id pairs them up.
                _ = Task.Run(() =>
                {
                    try
                    {
                        DebugTrace($"Handling MethodCall for call {id}, object {methodId}, method {methodNameId}");

                        object? retVal = null;
                        Type declaredRetValTypeSent = typeof(void);

                        Exception? methodCallException = null;
                        // GetRootObject sends object id 0 with NoReturnVal as the method name id.
                        // The reply carries Context under its runtime type, or under
                        // typeof(object) when Context is null.
                        if (methodId == 0 && methodNameId == NoReturnVal)
                        {
                            // Root object request
                            retVal = Context;
                            declaredRetValTypeSent = Context?.GetType() ?? typeof(object);
                        }
                        else
                        {
                            try
                            {
                                // The indexer throws KeyNotFoundException for an id that was never
                                // registered or was already dropped. The outer catch turns that
                                // into an exception reply.
                                var obj = _localRegisteredObjects[methodId];
                                var caller = ResolveObjectMethodCaller(obj.GetType());
                                var types = ResolveObjectSmartType(obj.GetType());

                                try
                                {
                                    // The type that comes back through the out parameter becomes
                                    // the declared type when the reply is encoded, so it decides
                                    // between the compact and the interface-list object form.
                                    retVal = caller.CallMethod(
                                        obj,
                                        mci,
                                        types,
                                        methodName,
                                        out declaredRetValTypeSent);
                                }
                                catch (Exception methodException)
                                {
                                    methodCallException = methodException;
                                    // Reflection invocation wraps the target's exception in
                                    // TargetInvocationException. Unwrapping it sends the target's
                                    // own message and stack trace.
                                    if (methodCallException is TargetInvocationException x && x.InnerException != null)
                                    {
                                        methodCallException = x.InnerException;
                                    }
                                    // Only text crosses the wire. The caller's ReceiveMessage
                                    // turns it into a RemoteCallException.
                                    retVal = $"Message: {methodCallException.Message}. Stack trace: {methodCallException.StackTrace}";
                                    declaredRetValTypeSent = typeof(string);
                                }
                            }
                            catch (Exception outerException)
                            {
                                methodCallException = outerException;
                                retVal = $"Exception resolving method call for local object. Message: {outerException.Message}";
                                declaredRetValTypeSent = typeof(string);
                            }
                        }

                        using var sendRentedMemory = MemoryPool<byte>.Shared.Rent(DefaultIOBufferSize);
                        var sendSpan = sendRentedMemory.Memory.Span;
                        // Completed only after the reply is sent, so the completion event of a
                        // returned Task (see HandleTaskCompletion) cannot reach the peer before
                        // the reply that introduces its id.
                        var tcs = new TaskCompletionSource<object>();
                        var retLength = PutValueIntoBuffer(
                            sendSpan,
                            id,
                            retVal,
                            tcs.Task,
                            declaredRetValTypeSent,
                            methodCallException != null ? ResponseKind.MethodCallException : ResponseKind.MethodCallReturn);
                        DebugTrace($"Returning value for call {id}, object {methodId}, method {methodNameId}... {methodCallException?.Message ?? string.Empty}");
                        _messageQueue.PutMessage(sendSpan.Slice(0, retLength));

                        DebugTrace($"...returned value for call {id}, object {methodId}, method {methodNameId}");
                        tcs.SetResult(null!);
                    }
                    catch (Exception e)
                    {
                        // Reached when encoding or sending the reply fails. A second reply with
                        // the exception text is attempted so the caller gets a
                        // RemoteCallException, and the exception is then rethrown inside the
                        // discarded task.
                        DebugTrace($"Exception handling MethodCall for call {id}, object {methodId}, method {methodNameId}. Exception {e}");
                        using var errorRentedMemory = MemoryPool<byte>.Shared.Rent(DefaultIOBufferSize);
                        var errorSpan = errorRentedMemory.Memory.Span;
                        var errorLength = PutValueIntoBuffer(
                            errorSpan,
                            id,
                            $"Message: {e.Message}. Stack trace: {e.StackTrace}",
                            Task.CompletedTask,
                            typeof(string),
                            ResponseKind.MethodCallException);
                        _messageQueue.PutMessage(errorSpan.Slice(0, errorLength));
                        throw;
                    }
                });

                return true;
            }
            else if (typeIds[0] == 3)
            {
                DebugTrace("RemoteEvent");
                // The header names the peer's call id, the proxy's object id and the event id; the
                // rest of the message is the encoded arguments.
                var id = typeIds[1];
                var objId = typeIds[2];
                var eventId = typeIds[3];

                var payload = s.Slice(16).ToArray();

                DebugTrace("Before handling RemoveEvent");

                _ = Task.Run(() =>
                {
                    try
                    {
                        DebugTrace("Handling RemoteEvent");
                        object? proxy = null;
                        // The indexer requires an entry for objId. The proxy may already have been
                        // collected, which leaves Target null and skips the completion step.
                        var weakProxy = _localRegisteredObjectProxies[objId];
                        if (weakProxy.Target != null)
                        {
                            proxy = weakProxy.Target;
                        }

                        // Only a task-completion event changes state: event id LocalObjectId aimed
                        // at a ProxyTask<T>. The payload is read as T and passed to TrySetResult
                        // through reflection, since T is only known at run time. Every other event
                        // is just acknowledged.
                        if (eventId == LocalObjectId &&
                            proxy is { } &&
                            proxy.GetType().IsGenericType &&
                            proxy.GetType().GetGenericTypeDefinition() == typeof(ProxyTask<>))
                        {
                            var retType = proxy.GetType().GetGenericArguments()[0];
                            ReadObject(
                                payload,
                                out var tempRetVal,
                                retType);

                            // TrySetResult
                            proxy.GetType().GetMethod(
                                "TrySetResult",
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                null,
                                [retType],
                                null)!.Invoke(proxy, new[] { tempRetVal });
                        }

                        using var retValRentedMemory = MemoryPool<byte>.Shared.Rent(DefaultIOBufferSize);
                        var retVal = retValRentedMemory.Memory.Span;
                        var tcs = new TaskCompletionSource<object>();
                        // Every event is answered as RemoteEventReturn with a null value, which
                        // ends the sender's wait in InvokeRemoteEvent.
                        var retLength = PutValueIntoBuffer(
                            retVal,
                            id,
                            null,
                            tcs.Task,
                            typeof(object),
                            ResponseKind.RemoteEventReturn);

                        _messageQueue.PutMessage(retVal.Slice(0, retLength));
                        tcs.SetResult(null!);
                    }
                    catch (Exception e)
                    {
                        DebugTrace($"Exception handling RemoteEvent. Exception: {e}");
                        throw;
                    }
                });

                return true;
            }
            else if (typeIds[0] == 6)
            {
                // Kind 6 comes from the peer's SendReferenceDrop: the peer holds no proxy for
                // objId any more, so both maps release the object and it can be collected. No
                // reply is sent.
                var id = typeIds[1];
                var objId = typeIds[2];

                DebugTrace($"Dropping reference to object id {objId} via event id {id}");

                if (_localRegisteredObjects.TryGetValue(objId, out var obj))
                {
                    _localRegisteredObjects.TryRemove(objId, out _);
                    _reverseLocalRegisteredObjects.TryRemove(obj, out _);
                }

                return true;
            }
            // Sync result
            else if (typeIds[0] == 2)
            {
                // Kind 2: slot 1 is the call id, and the encoded value starts at byte 8.
                var id = typeIds[1];
                DebugTrace($"MethodCallReturn - id {id}");

                Type? callReturnType = null;
                // When no call is waiting, for example because it timed out and was removed, mci
                // stays default with a null type and a null task. The value is still read and then
                // discarded.
                if (_methodCalls.TryGetValue(id, out var mci))
                {
                    callReturnType = mci.Item1;
                    if (callReturnType != null)
                    {
                        DebugTrace($"Got expected call return type as '{callReturnType}'");
                    }
                }
                else
                {
                    DebugTrace($"Could not resolve id {id} to a method call info");
                }

                ReadObject(
                    s[8..],
                    out var methodRetVal,
                    callReturnType);

                mci.Item2?.TrySetResult(methodRetVal);
                DebugTrace("Set return value on waiting task");

                return true;
            }
            else if (typeIds[0] == 5)
            {
                // Kind 5: the value is the exception text. It faults the waiting task with
                // RemoteCallException, which AwaitCallResponse rethrows to the caller.
                var id = typeIds[1];
                DebugTrace($"MethodCallException - id {id}");

                _methodCalls.TryGetValue(id, out var mci);
                ReadObject(
                    s[8..],
                    out var methodException,
                    typeof(string));
                mci.Item2?.TrySetException(new RemoteCallException(methodException?.ToString() ?? string.Empty));
                DebugTrace($"Set exception on waiting task. Message: {methodException}");

                return true;
            }
            // Async result
            else if (typeIds[0] == 4)
            {
                // Kind 4 ends the wait in InvokeRemoteEvent. An unknown id is read and ignored.
                var id = typeIds[1];
                DebugTrace($"RemoteEventReturn - id {id}");

                _eventCalls.TryGetValue(id, out var tcs);
                ReadObject(
                    s[8..],
                    out var eventRetVal,
                    typeof(object));
                tcs?.TrySetResult(eventRetVal);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each handler is built once per type under the lock. The custom factory wins; otherwise
        /// LocalMethodInvoker gets the type, this listener, the type's accepted interfaces and the
        /// trace callback.
        /// </summary>
        private CallHandler ResolveObjectMethodCaller(Type type)
        {
            lock (_serverCallerListLockObject)
            {
                if (!_serverCallerList.TryGetValue(type, out var caller))
                {
                    caller = _resolveObjectMethodCaller?.Invoke(type) ??
                             new Experimentation.LocalMethodInvoker(
                                                type,
                                                this,
                                                ResolveObjectSmartType(type),
                                                DebugTrace);
                    _serverCallerList[type] = caller;
                }

                return caller;
            }
        }

        /// <summary>
        /// Layout is the 2-byte type code 18 (TypeCode.String, the case ReadObject matches), an
        /// Int32 char count, then the raw UTF-16 chars. For "ab" that is 2 + 4 + 2 * 2 = 10 bytes.
        /// </summary>
        private static int PutStringIntoBuffer(
            Span<byte> destination,
            string str)
        {
            var typeCodeSpan = MemoryMarshal.Cast<byte, UInt16>(destination);
            destination = destination.Slice(2);
            typeCodeSpan[0] = 18;

            uint strLen = (UInt32)str.Length;
            var bufferLength = MemoryMarshal.Cast<byte, Int32>(destination);
            destination = destination.Slice(4);
            // The stored length is the number of chars, not bytes. DeserializeStringFromBuffer
            // reads it the same way.
            bufferLength[0]= (Int32)(str.Length);

            var buffer = MemoryMarshal.Cast<byte, char>(destination);
            str.AsSpan().CopyTo(buffer);

            return (int)(2 + 4 + strLen * 2);
        }

        /// <summary>
        /// Writes the 2-byte type code and then the value's own bytes, e.g. a type code and 4
        /// bytes for an int. Returns the bytes written.
        /// </summary>
        private static int PutIntIntoBuffer<T>(
            Span<byte> destination,
            UInt16 typeCode,
            T value) where T : unmanaged
        {
            var typeCodeSpan = MemoryMarshal.Cast<byte, UInt16>(destination);
            destination = destination.Slice(2);
            typeCodeSpan[0] = typeCode;

            var valueSpan = MemoryMarshal.Cast<byte, T>(destination);
            valueSpan[0] = value;

            return 2 + MemoryMarshal.AsBytes(valueSpan.Slice(0, 1)).Length;
        }

        /// <summary>
        /// Encodes one value at the start of destination and returns the bytes written. Cases are
        /// checked in order: fixed-size primitives and DateTime, string, arrays, non-primitive
        /// structs, references back to the peer's objects, null, and last any other object, which
        /// is registered locally and sent by id. relTcs completes once the enclosing message has
        /// been sent. declaredType picks the element type for arrays and the object form.
        /// </summary>
        private int PutValueIntoBuffer(
            Span<byte> destination,
            object? value, /* actual value */
            Task relTcs, /* Task relevant to this call */
            Type declaredType /* declared type of this call */,
            bool forceLocalSerialization = false)
        {
            // Each primitive is a 2-byte System.TypeCode value followed by its raw bytes; an int 5
            // takes 2 + 4 = 6 bytes.
            if (value is int i32)
            {
                var len = i32;
                PutIntIntoBuffer<int>(
                    destination,
                    (UInt16)TypeCode.Int32,
                    len);
                return 2/*type*/ + 4/*data*/;
            }

            if (value is Int64 i64)
            {
                var len = i64;
                PutIntIntoBuffer<Int64>(destination, (UInt16)TypeCode.Int64, len);
                return 2/*type*/ + 8/*data*/;
            }

            if (value is byte u8)
            {
                byte len = u8;
                PutIntIntoBuffer(destination, (UInt16)TypeCode.Byte, len);
                return 2/*type*/ + 1/*data*/;
            }

            if (value is Char c)
            {
                var len = c;
                PutIntIntoBuffer<char>(destination, (UInt16)TypeCode.Char, len);
                return 2/*type*/ + 2/*data*/;
            }

            if (value is Double db)
            {
                var len = db;
                PutIntIntoBuffer<Double>(destination, (UInt16)TypeCode.Double, len);
                return 2/*type*/ + 8/*data*/;
            }

            if (value is Single sn)
            {
                var len = sn;
                PutIntIntoBuffer<Single>(destination, (UInt16)TypeCode.Single, len);
                return 2/*type*/ + 4/*data*/;
            }

            if (value is bool b)
            {
                var len = b;
                // Written as one byte, 1 or 0. ReadObject treats any nonzero byte as true.
                PutIntIntoBuffer<byte>(destination, (UInt16)TypeCode.Boolean, (byte)(len ? 1 : 0));
                return 2/*type*/ + 1/*data*/;
            }

            if (value is DateTime dt)
            {
                // Only Ticks are sent. ReadObject rebuilds the value with
                // DateTimeKind.Unspecified, so Kind does not survive the trip.
                var len = dt.Ticks;
                PutIntIntoBuffer<Int64>(destination, (UInt16)TypeCode.DateTime, len);
                return 2/*type*/ + 8/*data*/;
            }

            if (value is string str)
            {
                return PutStringIntoBuffer(destination, str);
            }

            if (value is Array arg)
            {
                // Elements are encoded with the declared array's element type, so the declared
                // type must be an array type.
                var arrayElementType = declaredType.GetElementType();
                var arrayLength = arg.Length;
                if (arrayLength > DefaultInlineArrayLimit)
                {
                    throw new InvalidOperationException(
                        $"Cannot send arrays larger than {DefaultInlineArrayLimit} elements. Array length: {arrayLength}.");
                }

                // The header is ArrayTypeCode plus an Int32 length (6 bytes), then each element
                // with its own type code. A 3-element int array takes 6 + 3 * 6 = 24 bytes.
                PutIntIntoBuffer(destination, ArrayTypeCode, arrayLength);
                destination = destination.Slice(2 + 4);

                var totalSize = 0;
                for (var i = 0;
                     i < arrayLength;
                     i++)
                {
                    var arrayValueSize = PutValueIntoBuffer(
                        destination,
                        arg.GetValue(i),
                        relTcs,
                        arrayElementType!);
                    destination = destination.Slice(arrayValueSize);
                    totalSize += arrayValueSize;
                }

                return 2 + 4 + totalSize;
            }

            // Send non-primitive value types field by field.
            if (value?.GetType() is { } type &&
                type.IsValueType &&
                !type.IsPrimitive &&
                !typeof(IEnumerator).IsAssignableFrom(type))
            {
                // Public and private fields are written in name order with no header of their own.
                // ReadObject rebuilds them in the same order only when it is given the struct
                // type. A struct with int A and double B takes 6 + 10 = 16 bytes.
                var fieldInfos = from fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                 orderby fieldInfo.Name
                                 select fieldInfo;

                var totalSize = 0;
                foreach (var fieldInfo in fieldInfos)
                {
                    var fieldSize = PutValueIntoBuffer(
                        destination,
                        fieldInfo.GetValue(value)!,
                        relTcs,
                        fieldInfo.FieldType);
                    destination = destination.Slice(fieldSize);
                    totalSize += fieldSize;
                }

                return totalSize;
            }

            if (value is RemoteProxy remoteProxy)
            {
                // Proxies and bridged delegates stand for objects the peer owns. They are sent
                // back as the peer's own id under RemoteObjectTypeCode, and the peer looks that id
                // up in its _localRegisteredObjects.
                PutIntIntoBuffer(destination, RemoteObjectTypeCode, remoteProxy.GetObjectId());
                return 2/*type*/ + 4/*data*/;
            }

            if (value is ObjectProxy objectProxy)
            {
                PutIntIntoBuffer(destination, RemoteObjectTypeCode, objectProxy.Handle);
                return 2/*type*/ + 4/*data*/;
            }

            if (value is Delegate dMaybe &&
                DelegateBridge.TryGetCallHelper(dMaybe) is { } ch)
            {
                PutIntIntoBuffer(destination, RemoteObjectTypeCode, ch.ObjectId);
                return 2/*type*/ + 4/*data*/;
            }

            // Null is special. We send it just using the reserved 
            // type code 1 and a 64-bit value of 0, signifying null.
            if (value == null)
            {
                // ReadObject sees id 0 in the upper 32 bits and yields null. For Nullable targets
                // it checks this exact pattern first.
                PutIntIntoBuffer(destination, (UInt16)TypeCode.Object, (Int64)0);
                return 2/*type*/ + 8/*data*/;
            }

            var isDelegate = value is Delegate;
            // A new id is assigned on every send, and the reverse map is pointed at it, unless the
            // value is a delegate or forceLocalSerialization is set. In those two cases an id that
            // already exists is reused.
            if ((!forceLocalSerialization && !isDelegate) ||
                !_reverseLocalRegisteredObjects.TryGetValue(value, out var registeredObjectId))
            {
                registeredObjectId = GetNextLocalObjectId();

                // hold onto a reference to this local object
                // so it can't be garbage collected out from across
                // id boundaries
                _localRegisteredObjects[registeredObjectId] = value;

                // also update the reverse lookup
                // keyed by the actual reference
                _reverseLocalRegisteredObjects[value] = registeredObjectId;

                if (value is Task t)
                {
                    // when we retrieve this object from a return call,
                    // we want to correctly hook up the call sites to complete
                    // this task. The task we've added is the one tracking the return call
                    // so hook it up to result in the sending result
                    _ = HandleTaskCompletion(t, value, registeredObjectId, relTcs);
                }

                DebugTrace($"Generated new id {registeredObjectId} for object");
            }
            else
            {
                DebugTrace($"Resolved object value to id {registeredObjectId}");
            }

            // The interface-list form is used when the declared type is object, or when it is an
            // interface and the runtime type has more than one accepted interface. The receiver
            // can then build a proxy with every interface; otherwise only the id is sent and the
            // receiver relies on its own expected type.
            var isTypeInterface = declaredType.IsInterface && ResolveObjectSmartType(value.GetType())?.Length > 1;
            if (declaredType == typeof(object) || isTypeInterface)
            {
                var typeCodeSpan = MemoryMarshal.Cast<byte, UInt16>(destination);

                // Serializing remote object of known type as unknown
                typeCodeSpan[0] = (UInt16)TypeCode.Object;

                var types = ResolveObjectSmartType(value.GetType());
                // The count must not be 0, because ReadObject reads a zero count slot as the
                // compact form. The single name "System.Object" resolves to no interface, so the
                // receiver falls back to typeof(object).
                if (types.Length == 0)
                {
                    types = new Type[] { typeof(object) };
                }

                // Layout: UInt16 TypeCode.Object, UInt16 count, one encoded string per full name,
                // Int32 id. One name "A.IFoo" gives 2 + 2 + 18 + 4 = 26 bytes.
                typeCodeSpan[1] = (UInt16)(types.Length);

                Int32 totalFullTypeNamesLength = 0;
                foreach (var fullTypeName in from typeEntry in types
                    select typeEntry?.FullName ?? "Object")
                {
                    var fullTypeNameSize = PutStringIntoBuffer(
                        destination.Slice(4 + totalFullTypeNamesLength),
                        fullTypeName);
                    totalFullTypeNamesLength += fullTypeNameSize;
                }

                var objSpan = MemoryMarshal.Cast<byte, Int32>(destination.Slice(4 + totalFullTypeNamesLength));
                objSpan[0] = registeredObjectId;
                return 2/*type*/ + 2/*length*/ + totalFullTypeNamesLength + 4/*data*/;
            }
            else
            {
                // Putting the id in the upper 32 bits keeps bytes 2 and 3 zero, which is how
                // ReadObject tells this form from the list form. Id 101 is sent as 101 << 32 =
                // 433791696896 and shifted back on read.
                PutIntIntoBuffer(destination, (UInt16)TypeCode.Object, (Int64)registeredObjectId << 32);
                return 2/*type*/ + 8/*data*/;
            }
        }

        /// <summary>
        /// Keeps only the interfaces IsSmartType accepts and caches them per type under the lock.
        /// The result is empty when none qualify.
        /// </summary>
        private Type[] ResolveObjectSmartType(Type type)
        {
            lock (_serverCallerTypesListLockObject)
            {
                if (!_serverCallerTypesList.TryGetValue(type, out var types))
                {
                    types = type.GetInterfaces().Where(IsSmartType).ToArray();
                    _serverCallerTypesList[type] = types;
                }

                return types;
            }
        }

        /// <summary>
        /// Waits until the message carrying the task's id has been sent, then until the task
        /// finishes, and sends its Result as event LocalObjectId to that id so the peer's ProxyTask
        /// completes. Result is read by reflection because the type argument is only known at run
        /// time. A result whose type is named VoidTaskResult is sent as null.
        /// </summary>
        private async Task HandleTaskCompletion(Task t, object value, int id, Task messagedSentTask)
        {
            await messagedSentTask;
            await t;
            
            var retValProperty = value.GetType().GetProperty("Result");
            var retVal = retValProperty!.GetValue(t);
            if (retVal?.GetType()?.Name == "VoidTaskResult")
            {
                InvokeRemoteEvent(
                    id,
                    LocalObjectId,
                    new object?[] { null },
                    new[] { typeof(object) });
            }
            else
            {
                InvokeRemoteEvent(
                    id,
                    LocalObjectId,
                    new object?[] { retVal },
                    new[] { retVal?.GetType() ?? typeof(object) });
            }
        }

        /// <summary>
        /// Reads from the start of buffer without any alignment requirement; MemoryMarshal.Read
        /// throws if the buffer is shorter than T.
        /// </summary>
        public static T ReadValue<T>(ReadOnlySpan<byte> buffer) where T : struct
        {
            return MemoryMarshal.Read<T>(buffer);
        }

        /// <summary>
        /// The buffer starts after the type code: an Int32 char count, then UTF-16 chars. A
        /// negative count, or one larger than the chars present, throws. Returns 4 + 2 * count, so
        /// 8 for "ab"; callers add the 2-byte type code.
        /// </summary>
        private static int DeserializeStringFromBuffer(
            ReadOnlySpan<byte> buffer,
            out string value)
        {
            var intCastSpan = MemoryMarshal.Cast<byte, Int32>(buffer);
            var strByteLen = MemoryMarshal.Read<Int32>(MemoryMarshal.AsBytes(intCastSpan));

            var strCharSpan = MemoryMarshal.Cast<byte, char>(buffer.Slice(4));
            if (strByteLen < 0 || strByteLen > strCharSpan.Length)
            {
                throw new InvalidOperationException(
                    $"String length {strByteLen} is outside the bounds of the message.");
            }
            value = strCharSpan.Slice(0, strByteLen).ToString();

            return 4 + strByteLen * 2;
        }

        /// <summary>
        /// Merges several interfaces into one type that a single proxy can implement. One type
        /// returns as is, and an empty array throws.
        /// </summary>
        private static Type ResolveTypesToType(Type[] types)
        {
            if (types.Length == 0)
                throw new InvalidOperationException();
            if (types.Length == 1)
                return types[0];

            var str = string.Join("::", from t in types
                select t.ToString() into s
                orderby s
                select s);
            
            lock (_typeLockObject)
            {
                if (!_typeCache.TryGetValue(str, out var mixed))
                {
                    // A run-only dynamic assembly is created on the first merge and reused for
                    // every later one.
                    _typeModule ??= AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(Guid.NewGuid().ToString()), AssemblyBuilderAccess.Run).DefineDynamicModule("MainModule");

                    // ClassSemanticsMask has the same value as TypeAttributes.Interface, so
                    // together with Abstract the emitted type is an interface that extends each
                    // given one.
                    mixed = _typeModule.DefineType(
                        $"DorvetecIfcType{Interlocked.Increment(ref _typeInterlockCounter)}",
                        TypeAttributes.Public | TypeAttributes.ClassSemanticsMask | TypeAttributes.Abstract,
                        null,
                        types).CreateTypeInfo();
                    _typeCache[str] = mixed!;
                }

                return mixed!;
            }
        }

        /// <summary>
        /// Decodes one value from the start of buffer and returns the bytes consumed, type code
        /// included. retValType is needed for nullables, structs and arrays, whose layout or
        /// element type the wire does not carry, and it picks the proxy kind for peer objects.
        /// </summary>
        internal int ReadObject(
            ReadOnlySpan<byte> buffer,
            out object? value,
            Type? retValType = null)
        {
            value = null;
            var nullableType = retValType == null ? null : Nullable.GetUnderlyingType(retValType);
            // The null marker is TypeCode.Object with Int64 0, which is 10 bytes. Anything else is
            // read as the underlying type, so an int? holding 7 consumes 6 bytes.
            if (nullableType != null)
            {
                var typeCode = MemoryMarshal.Read<UInt16>(buffer);
                // is it null?
                if (typeCode == (UInt16)TypeCode.Object &&
                    ReadValue<Int64>(buffer[2..]) == 0)
                {
                    return 10;
                }

                return ReadObject(
                    buffer,
                    out value,
                    nullableType);
            }

            var typeCodeInt = MemoryMarshal.Cast<byte, UInt16>(buffer);
            // Mirrors the struct encoding in PutValueIntoBuffer: fields in name order with no
            // leading code. DateTime, void and enumerator structs are left out because they travel
            // with their own type code.
            if (retValType?.IsValueType == true &&
                !retValType.IsPrimitive &&
                retValType != typeof(DateTime) &&
                retValType != typeof(void) &&
                !retValType.GetInterfaces().Contains(typeof(IEnumerator)))
            {
                var state = Activator.CreateInstance(retValType);

                var fieldInfos = from fieldInfo in retValType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                 orderby fieldInfo.Name
                                 select fieldInfo;
                var totalSize = 0;
                foreach (var fieldInfo in fieldInfos)
                {
                    var fieldSize = ReadObject(
                        buffer,
                        out var fieldValue,
                        fieldInfo.FieldType);
                    fieldInfo.SetValue(state, fieldValue);
                    totalSize += fieldSize;

                    buffer = buffer.Slice(fieldSize);
                }

                value = state;
                return totalSize;
            }
            
            // Every case below has the 2-byte code consumed already, and each returned size adds
            // it back.
            buffer = buffer.Slice(2);

            var typeCodeNum = MemoryMarshal.Read<UInt16>(MemoryMarshal.AsBytes(typeCodeInt));
            switch (typeCodeNum)
            {
                case (UInt16)TypeCode.Int32:
                    value = ReadValue<Int32>(buffer);
                    return 2 + 4;
                case (UInt16)TypeCode.Int64:
                    value = ReadValue<Int64>(buffer);
                    return 2 + 8;
                case (UInt16)TypeCode.Byte:
                    value = ReadValue<byte>(buffer);
                    return 2 + 1;
                case (UInt16)TypeCode.Char:
                    value = ReadValue<char>(buffer);
                    return 2 + 2;
                case (UInt16)TypeCode.Double:
                    value = ReadValue<Double>(buffer);
                    return 2 + 8;
                case (UInt16)TypeCode.Single:
                    value = ReadValue<Single>(buffer);
                    return 2 + 4;
                case (UInt16)TypeCode.Boolean:
                    value = ReadValue<byte>(buffer) > 0;
                    return 2 + 1;
                case (UInt16)TypeCode.DateTime:
                    value = new DateTime(ReadValue<Int64>(buffer), DateTimeKind.Unspecified);
                    return 2 + 8;
                case (UInt16)TypeCode.String:
                    var strLen = DeserializeStringFromBuffer(buffer, out var localValue);
                    value = localValue;
                    return 2 + strLen;
                case ArrayTypeCode:
                    var arrayLength = ReadValue<int>(buffer);
                    if (arrayLength < 0 || arrayLength > DefaultInlineArrayLimit)
                    {
                        throw new InvalidOperationException(
                            $"Cannot receive arrays larger than {DefaultInlineArrayLimit} elements. Array length: {arrayLength}.");
                    }
                    buffer = buffer.Slice(4);
                    // The element type comes only from retValType, so the caller must pass the
                    // array type for Array.CreateInstance to succeed.
                    var elementType = retValType?.GetElementType() ?? null;
                    var array = Array.CreateInstance(elementType!, arrayLength);
                    value = array;
                    var totalSize = 2 + 4;
                    for (var i = 0; i < arrayLength; i++)
                    {
                        var arrayElementSize = ReadObject(
                            buffer,
                            out var localValue3,
                            elementType);
                        buffer = buffer.Slice(arrayElementSize);
                        totalSize += arrayElementSize;
                        array.SetValue(localValue3, i);
                    }

                    return totalSize;
                case RemoteObjectTypeCode:
                    // The id names an object this side gave out earlier. Id 0, or an id that was
                    // already dropped, yields null.
                    var objId2 = ReadValue<Int32>(buffer);
                    if (objId2 == 0)
                    {
                        value = null;
                    }
                    else if (_localRegisteredObjects.TryGetValue(objId2, out var regObj))
                    {
                        value = regObj;
                    }
                    else
                    {
                        value = null;
                    }

                    return 2 + 4;
                case (UInt16)TypeCode.Object:
                    Type? retType = null;
                    var intfTypes = new List<Type>();
                    int objId;
                    int totalTypeNameLength;
                    // A nonzero second UInt16 selects the interface-list form. Zero selects the
                    // compact id form, which includes null.
                    if (MemoryMarshal.Read<UInt16>(MemoryMarshal.AsBytes(typeCodeInt.Slice(1))) != 0)
                    {
                        var typesLength = MemoryMarshal.Read<UInt16>(MemoryMarshal.AsBytes(typeCodeInt.Slice(1)));
                        Int32 fullTypeNamesLength = 0;
                        for (var i = 0; i < typesLength; i++)
                        {
                            // Each name sits after the 2-byte count and the names before it, and
                            // the read skips that string's own type code; adding 2 counts that
                            // code in the total.
                            Int32 fullTypeNameLength = DeserializeStringFromBuffer(
                                buffer.Slice(2 + fullTypeNamesLength + 2),
                                out var fullTypeName);
                            fullTypeNameLength += 2;
                            fullTypeNamesLength += fullTypeNameLength;

                            // A name is looked up first in the valid assemblies, then in the
                            // well-known ones. Non-interface types and unknown names are skipped.
                            foreach (var assembly in _validInterfaceAssemblies)
                            {
                                retType = assembly.GetType(fullTypeName ?? string.Empty);
                                if (retType?.IsInterface == false)
                                {
                                    retType = null;
                                }

                                if (retType != null)
                                {
                                    break;
                                }
                            }

                            if (retType == null)
                            {
                                foreach (var assembly in _wellKnownAssemblies)
                                {
                                    retType = assembly.GetType(fullTypeName ?? string.Empty);
                                    if (retType?.IsInterface == false)
                                    {
                                        retType = null;
                                    }

                                    if (retType != null)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (retType != null)
                            {
                                intfTypes.Add(retType);
                            }
                        }

                        // The id follows the names, so the bytes consumed are 2 code + 2 count +
                        // names + 4 id.
                        objId = ReadValue<Int32>(buffer.Slice(2 + fullTypeNamesLength));
                        retValType = typeof(object);
                        if (intfTypes.Count > 0)
                        {
                            // One resolved interface is used directly; several are merged by
                            // ResolveTypesToType.
                            retValType = ResolveTypesToType(intfTypes.ToArray());
                        }
                        totalTypeNameLength = 4 + fullTypeNamesLength + 4;
                    }
                    else
                    {
                        // Compact form: the id is the upper 32 bits of the Int64.
                        objId = (Int32)(ReadValue<Int64>(buffer) >> 32);
                        totalTypeNameLength = 2 + 8;
                    }

                    // Id 0 yields null. A proxy that is still alive is reused, so one peer object
                    // maps to one proxy; otherwise a new proxy is built.
                    if (objId == 0)
                    {
                        value = null;
                    }
                    else if(_localRegisteredObjectProxies.TryGetValue(objId, out var proxy) &&
                            proxy.Target != null)
                    {
                        value = proxy.Target;
                    }
                    else
                    {
                        object? obj = null;
                        if (_createRemoteObjectProxy != null)
                        {
                            // The custom factory gets the resolved type and the id first; a null
                            // result falls through to the built-in kinds.
                            obj = _createRemoteObjectProxy?.Invoke(retValType ?? typeof(object), this, objId);
                        }

                        if (obj == null)
                        {
                            // Built-in kinds, in order: a bridged delegate, ProxyTask<object> for
                            // Task, ProxyTask<T> for Task<T>, ObjectProxy for object, otherwise a
                            // RemoteProxy carrying the interface list.
                            if (retValType != null && typeof(Delegate).IsAssignableFrom(retValType))
                            {
                                obj = DelegateBridge.CreateDelegate(retValType, this, objId);
                            }
                            else if (retValType != null && retValType == typeof(Task))
                            {
                                obj = new ProxyTask<object>(this, objId);
                            }
                            else if (retValType != null && retValType.IsGenericType && retValType.GetGenericTypeDefinition().IsAssignableFrom(typeof(Task<>)))
                            {
                                obj = Activator.CreateInstance(typeof(ProxyTask<>).MakeGenericType(retValType.GetGenericArguments()), this, objId);
                            }
                            else if (retValType == typeof(object))
                            {
                                obj = new ObjectProxy(objId, this);
                            }
                            else
                            {
                                var anonymousObj = (RemoteProxy)RemoteProxy.CreateProxyForType(retValType ?? typeof(object));
                                anonymousObj.SetObjectId(objId);
                                anonymousObj.Listener = this;
                                anonymousObj.SetLogger(DebugTrace);
                                if (intfTypes.Count > 0)
                                {
                                    anonymousObj.SetInterfaceTypes(intfTypes.ToArray());
                                }
                                else
                                {
                                    anonymousObj.SetInterfaceTypes(new[] { retValType ?? typeof(object) });
                                }

                                obj = anonymousObj;
                            }
                        }

                        // Only a weak reference is kept, so the proxy lives as long as the code
                        // that holds it. While it lives, event handling and later reads find it by
                        // id.
                        _localRegisteredObjectProxies[objId] = new WeakReference(obj);
                        value = obj;
                    }

                    return totalTypeNameLength;

                default:
                    throw new InvalidOperationException($"Cannot resolve type code {typeCodeNum}");
            }
        }

        private int GetNextLocalObjectId()
        {
            // Atomic because ids are assigned from concurrent handler tasks.
            return Interlocked.Increment(ref _nextObjId);
        }

        public int NextCallId()
        {
            return Interlocked.Increment(ref _nextMethodCallId);
        }

        public int GetLocalObjectCount()
        {
            return _localRegisteredObjects.Count;
        }

        public int GetRemoteObjectCount()
        {
            // Counts map entries, including entries whose proxy has already been collected.
            return _localRegisteredObjectProxies.Count;
        }

        /// <summary>
        /// A reply is an 8-byte header (kind, call id) followed by one encoded value.
        /// </summary>
        private int PutValueIntoBuffer(
            Span<byte> buffer, 
            int callId,
            object? retVal, /* value */
            Task eventTcs, /* Task relevant to this call */
            Type retValType,
            ResponseKind msgType = ResponseKind.MethodCallReturn)
        {
            var responseIntSpan = MemoryMarshal.Cast<byte, Int32>(buffer);
            // The kind is cast to byte but stored in a full int slot, which ReceiveMessage reads
            // back as the int kind.
            responseIntSpan[0] = (byte)msgType;
            responseIntSpan[1] = callId;

            var length = 8 + PutValueIntoBuffer(
                buffer.Slice(8),
                retVal,
                eventTcs,
                retValType);

            return length;
        }

        // Handles call from local to remote
        public T GetRootObject<T>()
        {
            // Blocks until the peer answers the root request with its Context or the timeout
            // passes, then casts the result to T.
            return (T)InvokeRemote(0, new CallHeader(NoReturnVal, 0, NoReturnVal), null, typeof(T), null);
        }

        /// <summary>
        /// Builds a kind-1 message, encodes each argument with the matching entry of argTypes, then
        /// blocks in AwaitCallResponse. Arguments are only written when both args and argTypes are
        /// non-null. forceNoSerializeRef is passed on as forceLocalSerialization.
        /// </summary>
        public object InvokeRemote(
            Int32 remoteObjectId,
            CallHeader mci,
            object?[]? args,
            Type? expectedReturnType,
            Type[]? argTypes,
            bool forceNoSerializeRef = false)
        {
            var id = NextCallId();

            using var sendRentedMemory = MemoryPool<int>.Shared.Rent(DefaultCallPayloadSize);
            var bufferIntSpan = sendRentedMemory.Memory.Span;

            // The header is written as ints, and the arguments go into the same memory through a
            // byte view starting at offset 24.
            bufferIntSpan[0] = 1;
            bufferIntSpan[1] = id;
            bufferIntSpan[2] = remoteObjectId;
            bufferIntSpan[3] = mci.ArgSize;
            bufferIntSpan[4] = mci.OutputSize;
            bufferIntSpan[5] = mci.MethodNameId;

            var dataSpan = MemoryMarshal.Cast<int, byte>(sendRentedMemory.Memory.Span);
            var destination = dataSpan.Slice(NamedCallStackHeaderSize);

            var length = NamedCallStackHeaderSize;

            // AwaitCallResponse completes this only after sending, so completion events for Task
            // arguments follow this message.
            var tcs = new TaskCompletionSource<object>();
            if (args != null && argTypes != null)
            {
                var i = 0;
                foreach (var argObj in 
                         args)
                {
                    var len = PutValueIntoBuffer(
                        destination,
                        argObj,
                        tcs.Task,
                        argTypes[i],
                        forceNoSerializeRef);
                    destination = destination.Slice(len);
                    length += len;
                    i++;
                }
            }

            DebugTrace($"CallRemoteMethod - id {id}");
            return AwaitCallResponse(
                id,
                expectedReturnType!,
                dataSpan,
                length,
                tcs);
        }

        public TimeSpan GetResponseTimeout()
        {
            return _messageResponseTimeout;
        }

        public void SetResponseTimeout(TimeSpan value)
        {
            _messageResponseTimeout = value;
        }

        /// <summary>
        /// Registers the call before sending so a fast reply handled on the receive thread finds
        /// it. Blocks the calling thread until the reply arrives or the timeout passes; Dispose
        /// ends the delay early, which also surfaces as TimeoutException. An exception reply
        /// rethrows as RemoteCallException from GetResult.
        /// </summary>
        public object AwaitCallResponse(
            Int32 remoteCallId,
            Type expectedReturnType,
            ReadOnlySpan<byte> buffer,
            Int32 payloadSize,
            TaskCompletionSource<object> messageSentTCS)
        {
            var tcs = new TaskCompletionSource<object?>();
            _methodCalls[remoteCallId] = new (expectedReturnType, tcs);

            _messageQueue.PutMessage(buffer.Slice(0, payloadSize));

            messageSentTCS.SetResult(null!);

            // Potentially infinite or long-running task
            var completionTask = tcs.Task;
            var expirationTask = Task.Delay(GetResponseTimeout(), _cts.Token);

            var winner = Task.WhenAny(completionTask, expirationTask).GetAwaiter().GetResult();
            if (winner == expirationTask)
            {
                _methodCalls.TryRemove(remoteCallId, out _);
                throw new TimeoutException($"Timed out waiting for remote method call {remoteCallId} to complete.");
            }

            var result = completionTask.GetAwaiter().GetResult();

            _methodCalls.TryRemove(remoteCallId, out _);
            DebugTrace($"Removing method call id '{remoteCallId}'");
            return
                result!;
        }

        /// <summary>
        /// Same send-and-wait pattern as InvokeRemote for a kind-3 event. argTypes needs one entry
        /// per argument, and the reply value is discarded.
        /// </summary>
        public void InvokeRemoteEvent(Int32 remoteObjectId, int eventId, Object?[]? args, Type[] argTypes)
        {
            var id = NextCallId();
            using var sendRentedMemory = MemoryPool<int>.Shared.Rent(DefaultCallPayloadSize);
            var bufferIntSpan = sendRentedMemory.Memory.Span;

            bufferIntSpan[0] = 3;
            bufferIntSpan[1] = id;
            bufferIntSpan[2] = remoteObjectId;
            bufferIntSpan[3] = eventId;

            var dataSpan = MemoryMarshal.Cast<int, byte>(sendRentedMemory.Memory.Span);
            var destination = dataSpan.Slice(RemoteEventHeaderSize);

            var length = RemoteEventHeaderSize;

            var tcs = new TaskCompletionSource<object>();
            if (args != null)
            {
                var i = 0;
                foreach (var argObj in 
                         args)
                {
                    var len = PutValueIntoBuffer(
                        destination,
                        argObj,
                        tcs.Task,
                        argTypes[i]);
                    destination = destination.Slice(len);
                    length += len;
                    i++;
                }
            }

            var responseTcs = new TaskCompletionSource<object?>();
            // Registered before sending so the reply cannot arrive before its entry exists.
            _eventCalls[id] = responseTcs;

            _messageQueue.PutMessage(dataSpan.Slice(0, length));

            tcs.SetResult(null!);

            // Potentially infinite or long-running task
            var completionTask = responseTcs.Task;
            var expirationTask = Task.Delay(GetResponseTimeout(), _cts.Token);

            var winner = Task.WhenAny(completionTask, expirationTask).GetAwaiter().GetResult();
            if (winner == expirationTask)
            {
                _eventCalls.TryRemove(id, out _);
                throw new TimeoutException($"Timed out waiting for remote event call {id} to complete.");
            }

            _ = completionTask.GetAwaiter().GetResult();

            _eventCalls.TryRemove(id, out _);
        }

        /// <summary>
        /// Forgets the local proxy entry and tells the peer to release its object. The message is
        /// three ints (kind, call id, object id), 12 bytes, and no reply is awaited.
        /// </summary>
        public void SendReferenceDrop(Int32 remoteObjectId)
        {
            DebugTrace($"Notifying for remote reference drop of object {remoteObjectId}");
            _localRegisteredObjectProxies.TryRemove(remoteObjectId, out _);
            var id = NextCallId();

            using var sendRentedMemory = MemoryPool<int>.Shared.Rent(DefaultCallPayloadSize);

            var bufferIntSpan = sendRentedMemory.Memory.Span;

            bufferIntSpan[0] = 6;
            bufferIntSpan[1] = id;
            bufferIntSpan[2] = remoteObjectId;

            var dataSpan = MemoryMarshal.Cast<int, byte>(sendRentedMemory.Memory.Span);
            var length = 12;

            _messageQueue.PutMessage(dataSpan.Slice(0, length));

        }

        /// <summary>
        /// Decides which types may cross the wire as interfaces: object, void, string, enums,
        /// primitives, any type from the valid assemblies, the listed non-generic interfaces, and
        /// instances of the listed generic definitions. Type arguments are checked recursively, so
        /// IDictionary&lt;string, IList&lt;int&gt;&gt; qualifies, while IList&lt;T&gt; qualifies
        /// only if T does.
        /// </summary>
        private bool IsSmartType(Type type)
        {
            if (type == typeof(object) ||
                type == typeof(void) ||
                type == typeof(string))
            {
                return true;
            }
            
            if (type.IsEnum)
                return true;
            if (type.IsPrimitive)
                return true;
            if (_validInterfaceAssemblies.Contains(type.Assembly))
                return true;

            foreach (var anonymousType in _wellKnownAnonymousTypes)
            {
                if (type == anonymousType)
                    return true;
            }

            if (type.IsGenericType)
            {
                var genericDef = type.GetGenericTypeDefinition();
                if (genericDef != null)
                {
                    foreach (var wellKnownGenericType in
                             _wellKnownGenericTypes)
                    {
                        if (genericDef == wellKnownGenericType)
                        {
                            var anyInvalid = type.GetGenericArguments()
                                .Any(x => !IsSmartType(x));
                            return !anyInvalid;
                        }
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
