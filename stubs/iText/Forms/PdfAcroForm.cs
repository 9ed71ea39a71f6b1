// Stands in for iText 7's iText.Forms.PdfAcroForm and iText.Forms.Fields.PdfFormField (package
// itext7, not served): GetAcroForm, GetAllFormFields and SetValue, as 014's cover page creator fills
// a form. Values are set through iTextSharp.LGPLv2.Core's AcroFields, which also draws each field's
// appearance.
using System;
using System.Collections.Generic;
using iText.Forms.Fields;
using iText.Kernel.Pdf;
using Sharp = iTextSharp.text.pdf;

namespace iText.Forms
{
    public class PdfAcroForm
    {
        private readonly Sharp.AcroFields _fields;

        private PdfAcroForm(Sharp.AcroFields fields) => _fields = fields;

        /// <summary>The document's form; with createIfNotExist a document without one gives an empty form, otherwise null.</summary>
        public static PdfAcroForm GetAcroForm(PdfDocument document, bool createIfNotExist)
        {
            var fields = document.Stamper?.AcroFields ?? document.Source?.AcroFields
                         ?? throw new InvalidOperationException("A new document has no form.");
            if (fields.Fields.Count == 0 && !createIfNotExist) return null;
            return new PdfAcroForm(fields);
        }

        /// <summary>Every field by its full name.</summary>
        public IDictionary<string, PdfFormField> GetAllFormFields()
        {
            var result = new Dictionary<string, PdfFormField>();
            foreach (var name in _fields.Fields.Keys)
                result[name] = new PdfFormField(_fields, name);
            return result;
        }
    }
}

namespace iText.Forms.Fields
{
    public class PdfFormField
    {
        private readonly Sharp.AcroFields _fields;
        private readonly string _name;

        internal PdfFormField(Sharp.AcroFields fields, string name)
        {
            _fields = fields;
            _name = name;
        }

        public PdfFormField SetValue(string value)
        {
            if (!_fields.SetField(_name, value))
                throw new InvalidOperationException("The field " + _name + " cannot take a value.");
            return this;
        }
    }
}
