/*
 * Reads a license XML file node by node into a LicenseInfo, and leaves saving to LicenseInfo
 * itself. ParseLicense is static and matches element names without regard to case. It copies some
 * elements into the result, and reads and discards others only to move past them. Any error after
 * the reader is created ends parsing quietly and returns whatever was filled so far. An instance
 * also builds a small schema when constructed and holds an optional product name.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Xsl;

using System.Xml.Schema;

using PCSWMM;



/// <summary>
/// LicenseXmlParser. Reads the saved license XML file into the license information and
/// saves the license information back to its file.
/// </summary>
public class LicenseXmlParser
{
	/// <summary>Internal use only.</summary>
	protected XmlSchema licenseSchema;

	/// <summary>Internal use only.</summary>
	protected string productName;


	/// <summary>
	/// The class constructor.
	/// </summary>
	public LicenseXmlParser()
	{
		licenseSchema = CreateLicenseSchema();
		productName = "";
	}

	/// <summary>
	/// The class constructor, which takes the product name.
	/// </summary>
	/// <param name="name">The product name.</param>
	public LicenseXmlParser(string name) : this()
	{
		// Chains to the parameterless constructor first, so the schema is built before the name is
		// stored.
		productName = name;
	}



	/// <summary>
	/// Builds (and returns) an XMLSchema object for the contained XML file.
	/// </summary>
	/// <returns></returns>
	protected XmlSchema CreateLicenseSchema()
	{

		XmlSchema inventoryschema = new XmlSchema();
		// Any failure while building, compiling or printing is written to the console and
		// swallowed, so the schema returned may not be compiled.
		try
		{
			//create and add new elements to the schema 
			XmlSchemaElement newElement = new XmlSchemaElement();
			inventoryschema.Items.Add(newElement);

			// The schema has a single global element of XML Schema type string.
			newElement.Name = "programname";
			newElement.SchemaTypeName = new XmlQualifiedName("string", "http://www.w3.org/2001/XMLSchema");

			//create a schema set, a cache for a W3C XMLSchema 
			XmlSchemaSet inventorySet = new XmlSchemaSet();

			//adding the schema to SchemaSet will check that the schema itself is valid 
			inventorySet.Add(inventoryschema);

			//compile entire set 
			inventorySet.Compile();
            
			//is the compiled schema valid?? 
			if(!inventorySet.IsCompiled)
				Console.WriteLine(Localizer2.GetLocalizedString("5536"));

			//define namespace manager for adding namespaces for traversing 
			XmlNamespaceManager _manager = new XmlNamespaceManager(new NameTable());
			// The prefix only affects how the schema prints to the console.
			_manager.AddNamespace("pnl", "http://www.w3.org/2001/XMLSchema");

			//write schema 
			inventoryschema.Write(Console.Out, _manager);
		} 
		catch(Exception e) 
		{ 
			Console.Write(e.ToString()); 
		} 

		return inventoryschema;
	}




	/// <summary>
	/// Reads the specified XML file and returns its content as a LicenseInfo.
	/// </summary>
	/// <param name="fileName"></param>
	/// <returns></returns>
	public static LicenseInfo ParseLicense(string fileName) 
	{
		// A null or empty name is rejected before any reader is created.
		if(fileName == null || fileName == "")
            throw new LicenseManagerException(Localizer2.GetLocalizedString("5537"));

		

		LicenseInfo ret = new LicenseInfo();
		XmlReaderSettings settings = new XmlReaderSettings(); 
		settings.IgnoreComments = true; 
		settings.IgnoreWhitespace = true; 
		// Created outside the try, so an exception from Create itself reaches the caller instead
		// of the empty catch.
		XmlReader reader = XmlReader.Create(fileName, settings); 

		try 
		{ 
			while (reader.Read()) 
			{ 
				
				if (reader.NodeType == XmlNodeType.Element) 
				{ 
					// The ReadElementContentAs calls leave the reader on the node after the
					// element's end tag, while ReadString stops at the end tag. After those calls,
					// the remaining tests in this pass look at the next node, so the order of
					// these checks decides which elements are picked up.
					if (reader.Name.ToLower() == "licenseversion") 
					{
						// The value is read only to move the reader on and is then discarded, as
						// with the other reads whose result is not stored.
						reader.ReadElementContentAsFloat();
					}
					if (reader.Name.ToLower() == "programname") 
					{ 
						reader.ReadString(); 
					} 
					if (reader.Name.ToLower() == "programversion") 
						ret.SetSecondaryKey(reader.ReadString()); 

					if (reader.Name.ToLower() == "username") 
						ret.SetUserName(reader.ReadString()); 

					if (reader.Name.ToLower() == "companyname") 
						ret.SetCompanyName(reader.ReadString()); 

					if (reader.Name.ToLower() == "firstname") 
						ret.SetFirstName(reader.ReadString()); 

					if (reader.Name.ToLower() == "lastname") 
						ret.SetLastName(reader.ReadString()); 
					if (reader.Name.ToLower() == "registrationdate") 
						ret.SetRegistrationDate(reader.ReadElementContentAsDateTime()); 

					if (reader.Name.ToLower() == "lastused") 
						ret.SetLastUsedDate(reader.ReadElementContentAsDateTime()); 

					if (reader.Name.ToLower() == "lastusedhash") 
						ret.SetLastUsedHash(reader.ReadString());  

					if (reader.Name.ToLower() == "registeredlevel") 
					{
						reader.ReadElementContentAsInt();
					}

					if (reader.Name.ToLower() == "maxusers") 
					{
						reader.ReadElementContentAsInt();
					}

					if (reader.Name.ToLower() == "installationcode") 
						reader.ReadString();  //we don't really need this line, but it is read.

					if (reader.Name.ToLower() == "activationcode") 
						ret.SetActivationCode(reader.ReadString()); 
					
					if (reader.Name.ToLower() == "supportexpiry") 
						reader.ReadString();

					if (reader.Name.ToLower() == "licensenumber") 
						ret.SetLicenseNumber(reader.ReadString());  

					if (reader.Name.ToLower() == "country") 
						ret.country = reader.ReadString();  
				} 
			}

			// Reached only when the whole file parsed without error; as a side effect, the company
			// name becomes the PDF report title.
			PdfReportBuilder.ReportTitle = ret.GetCompanyName();
		} 
		catch 
		{ 
		} 
		finally 
		{ 
			// Runs on success and on failure, so the file is released either way.
			reader.Close(); 
		}
		


		return ret;
	}



	/// <summary>
	/// Saves the supplied LicenseInfo (license information) to its license file.
	/// </summary>
	/// <param name="license"></param>
	public static void ActivateLicense(LicenseInfo license) 
	{
		// Saving is handed entirely to LicenseInfo.SaveLicenseFile.
		license.SaveLicenseFile();
	}



	/// <summary>
	/// Sets the product name.
	/// </summary>
	/// <param name="value"></param>
	[System.Runtime.CompilerServices.SpecialName]
	public void set_ProductName(string value)
	{
		productName = value;
	}



	/// <summary>
	/// Returns the product name.
	/// </summary>
	/// <returns></returns>
	[System.Runtime.CompilerServices.SpecialName]
	public string get_ProductName()
	{
		return productName;
	}
}
