namespace Licensing
{
    [System.Diagnostics.DebuggerDisplay("{Value}")]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly struct NativeHandle : System.IEquatable<NativeHandle>
    {
        internal readonly unsafe void* Handle;

        internal unsafe NativeHandle(void* aa)
        {
            this.Handle = aa;
        }

        internal unsafe NativeHandle(nint aa) : this((void*)aa)
        {
        }

        internal static NativeHandle
            CreateDefault()
        {
            return default(NativeHandle);
        }

        internal unsafe bool
            IsNull()
        {
            return (nuint)this.Handle == (nuint)0U;
        }

        public static unsafe implicit operator void*(NativeHandle aa)
        {
            return aa.Handle;
        }

        public static unsafe explicit operator NativeHandle(void* aa)
        {
            return new NativeHandle(aa);
        }

        public static unsafe bool operator ==(NativeHandle aa, NativeHandle ab)
        {
            return (void*)aa.Handle == (void*)ab.Handle;
        }

        public static bool operator !=(NativeHandle aa, NativeHandle ab)
        {
            return !(aa == ab);
        }

        public unsafe bool Equals(NativeHandle aa)
        {
            return this.Handle == aa.Handle;
        }

        public override bool Equals(object? aa)
        {
            if (aa is NativeHandle)
            {
                NativeHandle ab = (NativeHandle)aa;
                return this.Equals(ab);
            }
            return false;
        }

        public override unsafe int GetHashCode()
        {
            return (int)this.Handle;
        }

        public override unsafe string ToString()
        {
            return string.Format("0x{0:x}", (nuint)this.Handle);
        }

        public static unsafe implicit operator nint(NativeHandle aa)
        {
            return new System.IntPtr(aa.Handle);
        }

        public static unsafe explicit operator NativeHandle(nint aa)
        {
            return new NativeHandle((void*)aa);
        }

        public static unsafe explicit operator NativeHandle(nuint aa)
        {
            return new NativeHandle((void*)aa);
        }
    }

    [System.Diagnostics.DebuggerDisplay("{Value}")]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly struct Win32Bool : System.IEquatable<Win32Bool>
    {
        internal readonly int Value;

        internal Win32Bool(int aa)
        {
            this.Value = aa;
        }

        public static implicit operator int(Win32Bool aa)
        {
            return aa.Value;
        }

        public static explicit operator Win32Bool(int aa)
        {
            return new Win32Bool(aa);
        }

        public static bool operator ==(Win32Bool aa, Win32Bool ab)
        {
            return aa.Value == ab.Value;
        }

        public static bool operator !=(Win32Bool aa, Win32Bool ab)
        {
            return !(aa == ab);
        }

        public bool Equals(Win32Bool aa)
        {
            return this.Value == aa.Value;
        }

        public override bool Equals(object? aa)
        {
            if (aa is Win32Bool)
            {
                Win32Bool ab = (Win32Bool)aa;
                return this.Equals(ab);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("0x{0:x}", this.Value);
        }

        internal Win32Bool(bool aa)
        {
            this.Value = (aa != false ? 1 : 0);
        }

        public static implicit operator bool(Win32Bool aa)
        {
            return aa.Value != 0;
        }

        public static implicit operator Win32Bool(bool aa)
        {
            return new Win32Bool(aa);
        }
    }

    [System.Diagnostics.DebuggerDisplay("{Value}")]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly struct NativePointer : System.IEquatable<NativePointer>
    {
        internal readonly unsafe void* Address;

        internal unsafe NativePointer(void* aa)
        {
            this.Address = aa;
        }

        internal unsafe NativePointer(nint aa) : this((void*)aa)
        {
        }

        internal static NativePointer
            CreateDefault()
        {
            return default(NativePointer);
        }

        internal unsafe bool
            IsNull()
        {
            return (nuint)this.Address == (nuint)0U;
        }

        public static unsafe implicit operator void*(NativePointer aa)
        {
            return aa.Address;
        }

        public static unsafe explicit operator NativePointer(void* aa)
        {
            return new NativePointer(aa);
        }

        public static unsafe bool operator ==(NativePointer aa, NativePointer ab)
        {
            return (void*)aa.Address == (void*)ab.Address;
        }

        public static bool operator !=(NativePointer aa, NativePointer ab)
        {
            return !(aa == ab);
        }

        public unsafe bool Equals(NativePointer aa)
        {
            return this.Address == aa.Address;
        }

        public override bool Equals(object? aa)
        {
            if (aa is NativePointer)
            {
                NativePointer ab = (NativePointer)aa;
                return this.Equals(ab);
            }
            return false;
        }

        public override unsafe int GetHashCode()
        {
            return (int)this.Address;
        }

        public override unsafe string ToString()
        {
            return string.Format("0x{0:x}", (nuint)this.Address);
        }

        public static unsafe implicit operator nint(NativePointer aa)
        {
            return new System.IntPtr(aa.Address);
        }

        public static unsafe explicit operator NativePointer(nint aa)
        {
            return new NativePointer((void*)aa);
        }

        public static unsafe explicit operator NativePointer(nuint aa)
        {
            return new NativePointer((void*)aa);
        }
    }

    [System.Diagnostics.DebuggerDisplay("{Value}")]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly struct OpaqueHandle : System.IEquatable<OpaqueHandle>
    {
        internal readonly unsafe void* Pointer;

        internal unsafe OpaqueHandle(void* aa)
        {
            this.Pointer = aa;
        }

        internal unsafe OpaqueHandle(nint aa) : this((void*)aa)
        {
        }

        internal static OpaqueHandle
            CreateDefault()
        {
            return default(OpaqueHandle);
        }

        internal unsafe bool
            IsNull()
        {
            return (nuint)this.Pointer == (nuint)0U;
        }

        public static unsafe implicit operator void*(OpaqueHandle aa)
        {
            return aa.Pointer;
        }

        public static unsafe explicit operator OpaqueHandle(void* aa)
        {
            return new OpaqueHandle(aa);
        }

        public static unsafe bool operator ==(OpaqueHandle aa, OpaqueHandle ab)
        {
            return (void*)aa.Pointer == (void*)ab.Pointer;
        }

        public static bool operator !=(OpaqueHandle aa, OpaqueHandle ab)
        {
            return !(aa == ab);
        }

        public unsafe bool Equals(OpaqueHandle aa)
        {
            return this.Pointer == aa.Pointer;
        }

        public override bool Equals(object? aa)
        {
            if (aa is OpaqueHandle)
            {
                OpaqueHandle ab = (OpaqueHandle)aa;
                return this.Equals(ab);
            }
            return false;
        }

        public override unsafe int GetHashCode()
        {
            return (int)this.Pointer;
        }

        public override unsafe string ToString()
        {
            return string.Format("0x{0:x}", (nuint)this.Pointer);
        }

        public static unsafe implicit operator nint(OpaqueHandle aa)
        {
            return new System.IntPtr(aa.Pointer);
        }

        public static unsafe explicit operator OpaqueHandle(nint aa)
        {
            return new OpaqueHandle((void*)aa);
        }

        public static unsafe explicit operator OpaqueHandle(nuint aa)
        {
            return new OpaqueHandle((void*)aa);
        }
    }

    [System.Diagnostics.DebuggerDisplay("{Value}")]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
    internal readonly struct OpaqueReference : System.IEquatable<OpaqueReference>
    {
        internal readonly unsafe void* Reference;

        internal unsafe OpaqueReference(void* aa)
        {
            this.Reference = aa;
        }

        internal unsafe OpaqueReference(nint aa) : this((void*)aa)
        {
        }

        internal static OpaqueReference
            CreateDefault()
        {
            return default(OpaqueReference);
        }

        internal unsafe bool
            IsNull()
        {
            return (nuint)this.Reference == (nuint)0U;
        }

        public static unsafe implicit operator void*(OpaqueReference aa)
        {
            return aa.Reference;
        }

        public static unsafe explicit operator OpaqueReference(void* aa)
        {
            return new OpaqueReference(aa);
        }

        public static unsafe bool operator ==(OpaqueReference aa, OpaqueReference ab)
        {
            return (void*)aa.Reference == (void*)ab.Reference;
        }

        public static bool operator !=(OpaqueReference aa, OpaqueReference ab)
        {
            return !(aa == ab);
        }

        public unsafe bool Equals(OpaqueReference aa)
        {
            return this.Reference == aa.Reference;
        }

        public override bool Equals(object? aa)
        {
            if (aa is OpaqueReference)
            {
                OpaqueReference ab = (OpaqueReference)aa;
                return this.Equals(ab);
            }
            return false;
        }

        public override unsafe int GetHashCode()
        {
            return (int)this.Reference;
        }

        public override unsafe string ToString()
        {
            return string.Format("0x{0:x}", (nuint)this.Reference);
        }

        public static unsafe implicit operator nint(OpaqueReference aa)
        {
            return new System.IntPtr(aa.Reference);
        }

        public static unsafe explicit operator OpaqueReference(nint aa)
        {
            return new OpaqueReference((void*)aa);
        }

        public static unsafe explicit operator OpaqueReference(nuint aa)
        {
            return new OpaqueReference((void*)aa);
        }
    }
}
