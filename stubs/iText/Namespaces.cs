// Stands in for namespaces of iText 7 (package itext7, not served) that 014 imports but whose
// types it never uses: iText.Commons.Actions.Processors, iText.Kernel.Actions.Events, iText.IO.Util,
// iText.Kernel.Pdf.Extgstate. A namespace only exists with a type in it, so each holds an empty one.
namespace iText.Commons.Actions.Processors { internal static class NamespaceMarker { } }
namespace iText.Kernel.Actions.Events { internal static class NamespaceMarker { } }
namespace iText.IO.Util { internal static class NamespaceMarker { } }
namespace iText.Kernel.Pdf.Extgstate { internal static class NamespaceMarker { } }
