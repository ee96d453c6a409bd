/*
 * Declares the part of Excel's COM automation model that this program calls: the application
 * object, its workbook collection, the workbook with Close and SaveAs, and the enumerations whose
 * values those calls take. Each type carries TypeIdentifierAttribute, so the runtime treats it as
 * equivalent to the type with the same GUID, or the same scope and name, in the Excel type
 * library. Only the members declared here can be called from managed code. Control runs from
 * Application.Workbooks to Workbooks.Open, which returns a Workbook whose SaveAs and Close act on
 * that file, and ends with Application.Quit.
 */
namespace Microsoft.Office.Interop.Excel {
    using System.Runtime.InteropServices;
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    /// Open takes UpdateLinks as object, so one of these values reaches Excel boxed in a VARIANT.
    /// </summary>
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlUpdateLinks")]
    public enum XlUpdateLinks {
        
        xlUpdateLinksUserSetting = 1,
        
        xlUpdateLinksNever = 2,
        
        xlUpdateLinksAlways = 3,
    }
    
    /// <summary>
    /// Each member's DispIdAttribute fixes the dispatch ID it is called under. The
    /// LCIDConversionAttribute number is the zero-based position of the locale ID in the unmanaged
    /// call, so the 3 on Close puts it after the three declared parameters.
    /// </summary>
    [ComImport()]
    [GuidAttribute("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifierAttribute()]
    public interface _Workbook {
        
        /// <summary>
        /// All three arguments are optional VARIANTs (UnmanagedType.Struct), so a caller passes
        /// only the ones it needs and the others go as missing.
        /// </summary>
        [DispIdAttribute(277)]
        [LCIDConversionAttribute(3)]
        void Close([InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object SaveChanges, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Filename, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object RouteWorkbook) ;

        /// <summary>
        /// Of the twelve parameters only AccessMode is typed, and it defaults to xlNoChange. The
        /// other eleven are VARIANTs, and the locale ID follows them at position 12.
        /// </summary>
        [DispIdAttribute(1925)]
        [LCIDConversionAttribute(12)]
        void SaveAs([InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Filename, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object FileFormat, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Password, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object WriteResPassword, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object ReadOnlyRecommended, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object CreateBackup, [InAttribute()] [OptionalAttribute()] [DefaultParameterValueAttribute(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object ConflictResolution, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object AddToMru, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object TextCodepage, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object TextVisualLayout, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Local) ;
    }
    
    /// <summary>
    /// Because the interface extends IEnumerable, foreach can walk the open workbooks.
    /// </summary>
    [DefaultMemberAttribute("_Default")]
    [GuidAttribute("000208DB-0000-0000-C000-000000000046")]
    [TypeIdentifierAttribute()]
    [ComImport()]
    public interface Workbooks : IEnumerable {
        
        /// <summary>
        /// Filename is the only required argument and is marshalled as a BSTR. The fourteen
        /// optional arguments are VARIANTs, so the locale ID comes at position 15.
        /// </summary>
        [LCIDConversionAttribute(15)]
        [DispIdAttribute(1923)]
        [return: MarshalAsAttribute(UnmanagedType.Interface)]
        Excel.Workbook Open([InAttribute()] [MarshalAsAttribute(UnmanagedType.BStr)] string Filename, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object UpdateLinks, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object ReadOnly, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Format, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Password, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object WriteResPassword, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Origin, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Delimiter, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Editable, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Notify, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Converter, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object AddToMru, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object Local, [InAttribute()] [OptionalAttribute()] [MarshalAsAttribute(UnmanagedType.Struct)] object CorruptLoad) ;
    }
    
    /// <summary>
    /// These are the values for Open's CorruptLoad argument, which that method takes boxed as
    /// object.
    /// </summary>
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlCorruptLoad")]
    public enum XlCorruptLoad {
        
        xlNormalLoad = 0,
        
        xlRepairFile = 1,
        
        xlExtractData = 2,
    }
    
    /// <summary>
    /// The members are listed out of numeric order, which does no harm because every value is
    /// explicit and only the number crosses the COM boundary.
    /// </summary>
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlPlatform")]
    public enum XlPlatform {
        
        xlMacintosh = 1,
        
        xlMSDOS = 3,
        
        xlWindows = 2,
    }
    
    /// <summary>
    /// This is the type of SaveAs's AccessMode parameter, whose declared default is xlNoChange (1).
    /// </summary>
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlSaveAsAccessMode")]
    public enum XlSaveAsAccessMode {
        
        xlExclusive = 3,
        
        xlNoChange = 1,
        
        xlShared = 2,
    }
    
    /// <summary>
    /// These are the values for SaveAs's ConflictResolution argument, which is typed object, so
    /// they go boxed.
    /// </summary>
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlSaveConflictResolution")]
    public enum XlSaveConflictResolution {
        
        xlLocalSessionChanges = 2,
        
        xlOtherSessionChanges = 3,
        
        xlUserResolution = 1,
    }
    
    /// <summary>
    /// The application object that ExcelImporter creates through COM: its Workbooks and Quit.
    /// </summary>
    [ComImport()]
    [GuidAttribute("000208D5-0000-0000-C000-000000000046")]
    [TypeIdentifierAttribute()]
    public interface Application {
        
        /// <summary>
        /// The property is read-only and returns the collection through which files are opened.
        /// </summary>
        [DispIdAttribute(572)]
        Workbooks Workbooks { [return: MarshalAsAttribute(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// Shuts down the Excel instance behind this application object.
        /// </summary>
        [DispIdAttribute(302)]
        void Quit() ;
    }
    
    /// <summary>
    /// The workbook interface over _Workbook, which Workbooks.Open returns.
    /// </summary>
    [ComImport()]
    [GuidAttribute("000208DA-0000-0000-C000-000000000046")]
    [TypeIdentifierAttribute()]
    public interface Workbook : _Workbook {
    }
    
    /// <summary>
    /// Passed as SaveAs's FileFormat argument; xlCSV saves the active sheet as comma-separated text.
    /// </summary>
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Excel.XlFileFormat")]
    public enum XlFileFormat {
        
        /// <summary>
        /// Only the integer reaches Excel, so 6 must match the type library's number for this
        /// format exactly.
        /// </summary>
        xlCSV = 6,
    }
}
