#pragma warning disable 1591

namespace MSScriptControl
{
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// DScriptControlSource_Error
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("0e59f1d2-1fbe-11d0-8ff2-00a0d10038bc", "MSScriptControl.DScriptControlSource_ErrorEventHandler")]
    public delegate void DScriptControlSource_ErrorEventHandler();
    
    /// <summary>
    /// DScriptControlSource_Timeout
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("0e59f1d2-1fbe-11d0-8ff2-00a0d10038bc", "MSScriptControl.DScriptControlSource_TimeoutEventHandler")]
    public delegate void DScriptControlSource_TimeoutEventHandler();
    
    /// <summary>
    /// IScriptControl
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("0E59F1D3-1FBE-11D0-8FF2-00A0D10038BC")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IScriptControl
    {
        
        /// <summary>
        /// The DispId values must match the ones the COM object exposes, because calls are
        /// dispatched by number rather than by name. The string crosses as a BSTR in both
        /// directions.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1500)]
        string Language
        {
            [System.Runtime.InteropServices.DispIdAttribute(1500)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(1500)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Getter and setter share one dispatch id, and with no MarshalAs attribute the default
        /// bool marshaling applies.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1504)]
        bool AllowUI
        {
            [System.Runtime.InteropServices.DispIdAttribute(1504)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(1504)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Declared like AllowUI, with its own dispatch id.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1505)]
        bool UseSafeSubset
        {
            [System.Runtime.InteropServices.DispIdAttribute(1505)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(1505)]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            set;
        }
        
        /// <summary>
        /// Object is marshaled as IDispatch, so it must be reachable by COM through that interface.
        /// AddMembers is false when the caller omits it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2500)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AddObject([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Name, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object Object, [System.Runtime.InteropServices.InAttribute()] bool AddMembers = false);
        
        /// <summary>
        /// Takes and returns nothing; the call goes straight to the COM object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2501)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Reset();
        
        /// <summary>
        /// The whole of Code is passed as one BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2000)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void AddCode([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Code);
        
        /// <summary>
        /// UnmanagedType.Struct on an object return means a VARIANT, so whatever the COM side
        /// returns arrives converted to the matching .NET object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2001)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        object Eval([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Expression);
        
        /// <summary>
        /// Parameters goes out as a SAFEARRAY of VARIANTs and is passed by ref, so the array
        /// reference the caller holds can be replaced on return.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2003)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        object Run([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProcedureName, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref object[] Parameters);
    }
}
#pragma warning restore 1591
