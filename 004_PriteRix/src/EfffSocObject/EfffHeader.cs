/*
 * Holds one document as a header with metadata and a list of lines. The XmlElement attributes on
 * each line's fields put them out as XML elements, and ShouldSerializeParent_Id leaves the
 * Parent_Id element out when it has no value.
 */
using System;
using System.Collections.Generic;

namespace PriteRix.EfffSocObject
{
	#region Feuilles de Présence

	/// <summary>
	/// class for header of document efff
	/// </summary>
	public class EfffHeader
	{
		public string Journal;
		public EfffStatus Status;
		public DateTime GenDate;
		/// <summary>
		/// Starts at -1 until a real document number is assigned.
		/// </summary>
		public long DocNumber = -1;
		public string BookPeriod = string.Empty;
		public string Bookyear = string.Empty;
		/// <summary>
		/// Created with the header, so lines can be added without a null check.
		/// </summary>
		public IList<EfffLine> EfffLines = new List<EfffLine>();
		public string FileName = string.Empty;
	}

	public class EfffLine
	{
		//line 212
		[System.Xml.Serialization.XmlElement]
		public DateTime EntryDate;

		//line 214
		[System.Xml.Serialization.XmlElement]
		public string ImputationType;

		//line 216
		[System.Xml.Serialization.XmlElement]
		public decimal? Amount;

		//line 217
		[System.Xml.Serialization.XmlElement]
		public string Inss;

		//line 218
		[System.Xml.Serialization.XmlElement]
		public string WorkerName;

		//line 219
		[System.Xml.Serialization.XmlElement]
		public string WorkerFirstName;

		//line 220
		[System.Xml.Serialization.XmlElement]
		public string payrollSection;

		//line 221
		[System.Xml.Serialization.XmlElement]
		public string PayrollSectionLabel;

		//Extracted ID of corresponding Soda line
		[System.Xml.Serialization.XmlElement]
		public Guid? Parent_Id;

		public bool ShouldSerializeCredit() { return Amount != null; }

		/// <summary>
		/// XmlSerializer calls a ShouldSerialize method named after a member and writes that member
		/// only when the method returns true, so a null Parent_Id produces no element.
		/// </summary>
		public bool ShouldSerializeParent_Id() { return Parent_Id != null; }
	}

	#endregion
}
