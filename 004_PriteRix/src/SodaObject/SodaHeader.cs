/*
 * Holds one document as a header with its metadata and a list of debit or credit lines.
 * SodaHeaderStatus pairs a header with a treatment status and an optional message. XML attributes
 * and ShouldSerialize methods control which line fields are written: SocialPeriod is never
 * written, and Dedit or Credit appear only when they hold a value.
 */
using System;
using System.Collections.Generic;

namespace PriteRix.SodaObject
{
	#region Actes de Règlements Sociaux

	/// <summary>
	/// class for header of document soda
	/// </summary>
	public class SodaHeader
	{
		public string Journal;
		public DateTime GenDate;
		public string AccountPeriod;
		/// <summary>
		/// Starts as Error, so a header counts as failed until its processing sets another status.
		/// </summary>
		public CodaObject.TreatmentStatus Status = CodaObject.TreatmentStatus.Error;
		/// <summary>
		/// Starts at -1 until a real document number is assigned.
		/// </summary>
		public long DocNumber = -1;
		public string BookPeriod = string.Empty;
		public string Bookyear = string.Empty;
		public IList<SodaLine> SodaLines = new List<SodaLine>();
		public string FileName = string.Empty;
	}


	public class SodaLine
	{
		//Line 210 Fields 1 and 2
		[System.Xml.Serialization.XmlIgnore]
		public string SocialPeriod;

		//Line 212
		[System.Xml.Serialization.XmlElement]
		public string Account;

		//Line 220
		[System.Xml.Serialization.XmlElement]
		public string Label;

		//Line 230
		[System.Xml.Serialization.XmlElement]
		public decimal? Dedit;

		//Line 231
		[System.Xml.Serialization.XmlElement]
		public decimal? Credit;

		//Line 232
		[System.Xml.Serialization.XmlElement]
		public string WorkerCategory;

		//Line 233
		[System.Xml.Serialization.XmlElement]
		public string WorkerCategoryLabel;

		//Line 234
		[System.Xml.Serialization.XmlElement]
		public string PayrollCode;

		//Line 235
		[System.Xml.Serialization.XmlElement]
		public string PayrollCodeLabel;

		//Line 236
		[System.Xml.Serialization.XmlElement]
		public string Department;

		//Line 238
		[System.Xml.Serialization.XmlElement]
		public string Remarks;

		/// <summary>
		/// XmlSerializer writes Dedit and Credit only when these return true, so a line with just a
		/// credit amount produces no Dedit element.
		/// </summary>
		public bool ShouldSerializeDedit() { return Dedit != null; }
		public bool ShouldSerializeCredit() { return Credit != null; }
	}

	/// <summary>
	/// Its Status is a separate field, and neither constructor reads or changes the wrapped
	/// header's own Status.
	/// </summary>
	public class SodaHeaderStatus
	{
		public SodaHeader SodaHeader;
		public CodaObject.TreatmentStatus Status;
		public string Info;

		/// <summary>
		/// Constructor for SodaHeaderStatus object
		/// </summary>
		/// <param name="sodaHeader">SodaHeader</param>
		/// <param name="status">SodaHeader.Status</param>
		public SodaHeaderStatus(SodaHeader sodaHeader, CodaObject.TreatmentStatus status)
		{
			// This overload leaves Info null. Use the three-argument overload to attach a message.
			this.SodaHeader = sodaHeader;
			this.Status = status;
		}

		/// <summary>
		/// Constructor for SodaHeaderStatus object
		/// </summary>
		/// <param name="sodaHeader">SodaHeader</param>
		/// <param name="status">SodaHeader.Status</param>
		/// <param name="info">additional information</param>
		public SodaHeaderStatus(SodaHeader sodaHeader, CodaObject.TreatmentStatus status, string info)
		{
			this.SodaHeader = sodaHeader;
			this.Status = status;
			this.Info = info;
		}

	}

	#endregion
}
