/*
 * Checks a content XML stream against an XSD and a fixed root name and namespace, returning a pass
 * flag plus a list of located messages. The schema text is read once from the given reader and
 * reused. A broken schema fails before the stream is touched. Next the root name and xmlns are
 * checked, and then a full pass collects every schema error and warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace SifManagement
{
	/// <summary>
	/// Line and position come from the XML exception; the message-only constructor uses 0 for both
	/// to mean no location.
	/// </summary>
	public class ValidationError
	{
		public int LineNumber
		{
			get;
			set;
		}

		public int LinePosition
		{
			get;
			set;
		}

		public string Message
		{
			get;
			set;
		}

		public ValidationError( XmlException e )
		{
			LineNumber = e.LineNumber;
			LinePosition = e.LinePosition;
			Message = e.Message;
		}

		public ValidationError( XmlSchemaException e )
		{
			LineNumber = e.LineNumber;
			LinePosition = e.LinePosition;
			Message = e.Message;
		}

		public ValidationError( string message )
		{
			LineNumber = 0;
			LinePosition = 0;
			Message = message;
		}
	}

	public class ContentValidator
	{
		public string ContentNamespace
		{
			get;
			set;
		}

		public TextReader ContentSchema
		{
			get;
			set;
		}

		/// <summary>
		/// Set on the first Validate and never cleared, so later changes to ContentSchema are not
		/// seen.
		/// </summary>
		private string schemaText;

		public ContentValidator()
			: this( "dorlavio-2.0", new StringReader( WelsaVik.Properties.Resources.content_xsd ) )
		{
		}

		public ContentValidator( string contentNamespace, TextReader contentSchema )
		{
			ContentNamespace = contentNamespace;
			ContentSchema = contentSchema;
		}

		/// <summary>
		/// Returns true only if the document loads and schema validation reports no error; warnings
		/// are listed but keep the result true.
		/// </summary>
		public bool Validate( Stream stream, out List<ValidationError> errors )
		{
			errors = new List<ValidationError>();
			bool parseOk = true;
			bool schemaOk = true;

			// ContentSchema is read to its end once and its text kept, so every Validate reads the
			// schema from the start.
			schemaText = schemaText ?? ContentSchema.ReadToEnd();

			XmlSchema schema = XmlSchema.Read( new StringReader( schemaText ), ( object sender, ValidationEventArgs e ) =>
			{
				if ( e.Severity == XmlSeverityType.Error )
					schemaOk = false;
			} );

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.Schema;
			// A schema with errors is not added, as adding it would throw before the check below.
			if ( schemaOk )
				settings.Schemas.Add( schema );

			if ( !schemaOk )
			{
				errors.Add( new ValidationError( "Schema invalid." ) );
				return false;
			}

			try
			{
				XmlReader reader = XmlReader.Create( stream, settings );

				XmlDocument xdoc = new XmlDocument();
				// The reader validates during Load with no handler, so the first schema error
				// throws here and is caught below as a single XmlSchemaException entry.
				xdoc.Load( reader );

				XmlNode rootNode = xdoc.DocumentElement;

				if ( rootNode == null )
				{
					errors.Add( new ValidationError( "Could not find root node." ) );
					return false;
				}

				// Name is the qualified name, so a prefixed root such as x:Dorlavio fails here.
				if ( rootNode.Name != "Dorlavio" )
				{
					errors.Add( new ValidationError( string.Format( "Could not find root node 'Dorlavio'. Found {0}.", rootNode.Name ) ) );
					return false;
				}

				XmlAttribute namespaceAttribute = rootNode.Attributes["xmlns"];
					
				if ( namespaceAttribute == null )
				{
					errors.Add( new ValidationError( "Missing namespace." ) );
					return false;
				}
				else if ( namespaceAttribute.Value != ContentNamespace )
				{
					errors.Add( new ValidationError( "Incorrect namespace." ) );
					return false;
				}

				List<ValidationError> validationErrors = new List<ValidationError>();

				// Unlike Load, this pass reports through the callback, so every error and warning
				// is collected; only errors clear parseOk.
				xdoc.Validate( ( object sender, ValidationEventArgs e ) =>
				{
					switch ( e.Severity )
					{
						case XmlSeverityType.Error:
							validationErrors.Add( new ValidationError( e.Exception ) );
							parseOk = false;
							break;
						case XmlSeverityType.Warning:
							validationErrors.Add( new ValidationError( e.Exception ) );
							break;
					}
				} );

				errors.AddRange( validationErrors );
			}
			catch ( XmlException e )
			{
				errors.Add( new ValidationError( e ) );
				parseOk = false;
			}
			catch ( XmlSchemaException e )
			{
				errors.Add( new ValidationError( e ) );
				parseOk = false;
			}
			catch ( Exception e )
			{
				errors.Add( new ValidationError( "General exception: " + e.Message ) );
				parseOk = false;
			}

			return parseOk;
		}
	}
}
