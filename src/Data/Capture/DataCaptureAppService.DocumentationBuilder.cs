/*
 * Writes an API import configuration's mapping requirements into an in-memory PDF and returns its
 * bytes. The PDF has header lines for the repository and API settings, then one line per column,
 * each followed by its option mappings as indented input -> output lines. A page-end handler is
 * attached before any content.
 */
using System.IO;
using iText.Kernel.Events;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;

namespace Peltafen.Compliance.Data.Capture
{
    /// <summary>
    /// The PDF that tells a client how to push rows for an API import configuration: where the rows stand and which
    /// value each column takes, with the input values it maps; each page numbered.
    /// </summary>
    internal partial class DocumentationBuilder
    {
        public byte[] BuildDocumentation(ImportConfigurationApiDocumentaionBuilderModel model)
        {
            using var stream = new MemoryStream();
            var pdfDocument = new PdfDocument(new PdfWriter(stream));
            // Registered before the first Add so the handler runs at the end of every page, the
            // first page included.
            pdfDocument.AddEventHandler(PdfDocumentEvent.END_PAGE, new DocumentationBuilderEventHandler());
            var document = new Document(pdfDocument);

            // Falls back to the repository name when no friendly name is set.
            document.Add(new Paragraph($"{model.RepositoryFriendlyName ?? model.Repository} - API Import Mapping Requirements"));
            document.Add(new Paragraph($"Repository: {model.Repository}"));
            document.Add(new Paragraph($"Configuration: {model.ModelId}"));
            document.Add(new Paragraph($"Content type: {model.ImportApiConfiguration.ContentType}"));
            document.Add(new Paragraph($"List path: {model.ImportApiConfiguration.ListPath}"));
            document.Add(new Paragraph($"Flatten delimiter: {model.ImportApiConfiguration.FlattenDelimiter}"));
            document.Add(new Paragraph($"Paging path: {model.ImportApiConfiguration.PagingPath}"));

            foreach (var column in model.Columns)
            {
                document.Add(new Paragraph($"{column.ColumnName}: {column.Path} {column.Description}"));
                foreach (var option in column.OptionMappings)
                {
                    document.Add(new Paragraph($"    {option.InputValue} -> {option.OutputValue} {option.Description}"));
                }
            }

            // Closing writes the rest of the PDF into the stream, so calling ToArray before this
            // would return an incomplete file.
            document.Close();
            return stream.ToArray();
        }
    }
}
