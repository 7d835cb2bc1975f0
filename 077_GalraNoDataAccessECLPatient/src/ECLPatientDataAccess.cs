/*
 * Reads a patient's chart content from the main database: encounter documents, scanned ICS
 * documents, images and their page files. It also writes signature annotations and reads user and
 * signature preferences. Each public method opens its own DatabaseClient from Settings, runs SQL
 * through SmartDataTable or a command, and maps rows to contract entities with EntityHelper. The
 * document and image readers then run a second category query, group the category descriptions by
 * document or image id, and attach the lists before returning. The enterprise, practice, user and
 * timezone fields come from the constructors, or from Session inside GetPatientIcsDocuments(Guid,
 * bool), and the annotation and preference methods read them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;
using GalraNo.Contract.ECL;
using GalraNo.Contract.ElectronicContentLib;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data.Schema;
using RenvoVo.Server;
using StructureMap;

namespace GalraNo.DataAccess.ECLPatient
{
	[InProcServiceBehavior, IxlaTra]
	public class ECLPatientDataAccess : InProcServiceBase, IEclPatientDataAccess
	{
		/// <summary>
		/// preference_type value that marks EMR signature rows in imaging_preferences.
		/// AddEmrImageSignatureAnnotation writes it and GetEHRProviderSignaturePreference filters
		/// on it, so the two stay consistent only while both use this constant.
		/// </summary>
		private const Int32 EmrSignaturePreferenceId = 1000;
		/// <summary>
		/// The caller context fields start empty and stay that way under the default constructor,
		/// unless a constructor taking ids or GetPatientIcsDocuments(Guid, bool) with a live
		/// Session assigns them.
		/// </summary>
		private string _enterpriseId = string.Empty;
		private string _practiceId = string.Empty;
		private string _userId = string.Empty;
		/// <summary>
		/// Passed to ServerDateTime when building the _tz reference ids for inserts and the text
		/// returned by GetServerDateTime.
		/// </summary>
		private string _timezone = string.Empty;

		/// <summary>
		/// Default Constructor to Initialize service
		/// </summary>
		[DefaultConstructor]
		public ECLPatientDataAccess()
		{
		}

		/// <summary>
		/// Sets enterprise, practice and user context but leaves _timezone empty.
		/// </summary>
		public ECLPatientDataAccess(string enterpriseId, string practiceId, string userId)
		{
			this._enterpriseId = enterpriseId;
			this._practiceId = practiceId;
			this._userId = userId;
		}

		/// <summary>
		/// Sets the full context, including the timezone that the ServerDateTime calls use.
		/// </summary>
		public ECLPatientDataAccess(string enterpriseId, string practiceId, string userId, string timezone)
		{
			this._enterpriseId = enterpriseId;
			this._practiceId = practiceId;
			this._userId = userId;
			this._timezone = timezone;
		}

		/// <summary>
		/// Returns every document of one person across all enterprises and practices, with
		/// encounter data and any view-history categories attached.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<PatientDocument> GetPatientDocuments(Guid personId)
		{
			// Validation runs before any connection is opened, so an empty id costs no database
			// round trip.
			if (personId == Guid.Empty) { throw new ArgumentException("PersonId is required"); }

			var sqlCommand = new StringBuilder();
			sqlCommand.Append(" SELECT p.enterprise_id, p.practice_id, p.person_id, p.case_id, p.enc_timestamp, p.enc_timestamp_tz, p.enc_id, p.parent_enc_id, ");
			sqlCommand.Append(" d.document_desc, d.document_id, d.signoff_status, d.app_created_by, s.perm_pos, d.create_timestamp, d.create_timestamp_tz, d.modify_timestamp, d.modify_timestamp_tz ");
			sqlCommand.Append(" FROM patient_documents d WITH (NOLOCK) ");
			// LEFT join: a document with no matching security item is still returned, with
			// perm_pos empty.
			sqlCommand.Append(" LEFT OUTER JOIN security_items s WITH (NOLOCK) ON d.document_desc = s.description AND ");
			sqlCommand.Append(" s.item_type = 'D' and s.delete_ind = 'N' ");
			// INNER join: a document whose enc_id has no encounter row is dropped from the result.
			sqlCommand.Append(" INNER JOIN patient_encounter p WITH (NOLOCK) on d.enc_id = p.enc_id ");
			// Requiring the document and the encounter to share person_id keeps only documents
			// recorded under that person's own encounters.
			sqlCommand.Append(" WHERE d.person_id = p.person_id ");
			sqlCommand.Append(" AND p.person_id = @personId ");
			// Sorted by encounter time, then by document description within an encounter.
			sqlCommand.Append(" ORDER BY p.enc_timestamp, d.document_desc");

			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				PatientDocument[] documents;
				// The rows are turned into an array while the table is still open, so the result
				// no longer depends on the disposed table.
				using (var dt = new SmartDataTable(sqlCommand.ToString(), database, false,
					new SmartParam("@personId", personId)))
				{
					var helper = new EntityHelper<PatientDocument>(dt);
					documents = helper.ToArray();
				}

				// Categories are linked through view_history by encounter and by document
				// description, with object_type 'D' restricting the match to documents.
				var catSql = "select pd.document_id, pd.document_desc, vh.cat_id, vcm.cat_desc from patient_documents pd left join view_history vh on pd.enc_id = vh.enc_id and pd.document_desc = vh.[object_id] and vh.object_type = 'D' left join view_categories_mstr vcm on vh.cat_id = vcm.cat_id where pd.person_id = @personId AND vcm.delete_ind <> 'Y'";
				// Groups category text by document id; for example, rows (A,"Labs"), (A,"Imaging")
				// and (B,empty) give A -> ["Labs","Imaging"] and no entry for B.
				var docCategories = new Dictionary<Guid, List<string>>();
				using (var dt1 = new SmartDataTable(catSql, database, false, new SmartParam("@personId", personId)))
				{
					foreach (SmartRow dr in dt1)
					{
						var docId = dr["document_id"].GetSysGuid();
						var cat = dr["cat_desc"].GetString();
						// Rows without a category description are skipped, so such documents keep
						// whatever Categories value EntityHelper produced.
						if (!string.IsNullOrEmpty(cat))
						{
							if (docCategories.ContainsKey(docId))
							{
								docCategories[docId].Add(cat);
							}
							else
							{
								docCategories.Add(docId, new List<string> { cat });
							}
						}
					}
				}

				// Only documents that have a dictionary entry receive the grouped list; the others
				// are left as mapped.
				documents.Where(d => docCategories.ContainsKey(d.DocumentId)).Update(d => d.Categories = docCategories[d.DocumentId]);

				return documents;
			}
		}

		/// <summary>
		/// Same result shape as the person-only overload, but restricted to one enterprise and
		/// practice; all three arguments are required.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<PatientDocument> GetPatientDocuments(Guid personId, string enterpriseId, string practiceId)
		{
			if (personId == Guid.Empty) { throw new ArgumentException("PersonId is required"); }
			if (string.IsNullOrEmpty(enterpriseId)) { throw new ArgumentException("Enterprise id is required"); }
			if (string.IsNullOrEmpty(practiceId)) { throw new ArgumentException("Practice id is required"); }

			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				PatientDocument[] documents;
				// The extra enterprise and practice equalities between the document and the
				// encounter keep rows from another practice out of the result even when person and
				// encounter match.
				using (var dt =
					new SmartDataTable(
						"SELECT p.enterprise_id, p.practice_id, p.person_id, p.case_id, p.enc_timestamp, p.enc_timestamp_tz, p.enc_id, p.parent_enc_id, d.document_desc, d.document_id, d.signoff_status, d.app_created_by, s.perm_pos, d.create_timestamp, d.create_timestamp_tz, d.modify_timestamp, d.modify_timestamp_tz FROM patient_documents d WITH (NOLOCK) LEFT OUTER JOIN security_items s WITH (NOLOCK) ON d.document_desc = s.description AND s.item_type = 'D' and s.delete_ind = 'N' INNER JOIN patient_encounter p WITH (NOLOCK) on d.enc_id = p.enc_id WHERE d.enterprise_id = p.enterprise_id AND d.practice_id = p.practice_id AND d.person_id = p.person_id AND p.enterprise_id = @enterpriseId AND p.practice_id = @practiceId AND p.person_id = @personId ORDER BY p.enc_timestamp, d.document_desc",
						database, false, new SmartParam("@personId", personId), new SmartParam("@enterpriseId", enterpriseId),
						new SmartParam("@practiceId", practiceId)))
				{
					var helper = new EntityHelper<PatientDocument>(dt);
					documents = helper.ToArray();
				}

				// The category query is narrowed by the same enterprise and practice, so only
				// in-scope documents gain entries.
				var catSql = "select pd.document_id, pd.document_desc, vh.cat_id, vcm.cat_desc from patient_documents pd left join view_history vh on pd.enc_id = vh.enc_id and pd.document_desc = vh.[object_id] and vh.object_type = 'D' left join view_categories_mstr vcm on vh.cat_id = vcm.cat_id where pd.person_id = @personId AND pd.enterprise_id = @enterpriseId AND pd.practice_id = @practiceId AND vcm.delete_ind <> 'Y'";
				var docCategories = new Dictionary<Guid, List<string>>();
				using (var dt1 = new SmartDataTable(catSql, database, false, new SmartParam("@personId", personId), new SmartParam("@enterpriseId", enterpriseId), new SmartParam("@practiceId", practiceId)))
				{
					foreach (SmartRow dr in dt1)
					{
						var docId = dr["document_id"].GetSysGuid();
						var cat = dr["cat_desc"].GetString();
						if (!string.IsNullOrEmpty(cat))
						{
							if (docCategories.ContainsKey(docId))
							{
								docCategories[docId].Add(cat);
							}
							else
							{
								docCategories.Add(docId, new List<string> { cat });
							}
						}
					}
				}

				documents.Where(d => docCategories.ContainsKey(d.DocumentId)).Update(d => d.Categories = docCategories[d.DocumentId]);

				return documents;
			}
		}

		/// <summary>
		/// Returns a person's scanned (ICS) documents scoped either to the enterprise or to the
		/// practice, enriched per document with date of service, rendering provider and type
		/// categories.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<PatientIcsDocument> GetPatientIcsDocuments(Guid personId, bool enterpriseChart)
		{
			// When a service Session exists, it overwrites the instance context. The new values
			// persist for later calls on this instance, such as the annotation inserts.
			if (Session != null)
			{
				_enterpriseId = Session.EnterpriseId;
				_practiceId = Session.PracticeId;
				_userId = Session.UserId.ToString();
			}
			// Checked after the Session copy, so the context fields are updated even when the id
			// is rejected.
			if (personId == Guid.Empty) { throw new ArgumentException("PersonId is required"); }
			var paramList = new List<SmartParam>();
			paramList.Add(new SmartParam("@personId", personId));
			// rn = 1 keeps one index_value row per document; see the CTE below.
			var whereClause = " where d.delete_ind = 'N' and iv.rn = 1 ";
			// true scopes by enterprise and false by practice; only the matching parameter is
			// added, to fit the single placeholder appended to the filter.
			if (enterpriseChart)
			{
				paramList.Add(new SmartParam("@enterpriseId", _enterpriseId));
				whereClause += " AND d.enterprise_id = @enterpriseId ";
			}
			else
			{
				paramList.Add(new SmartParam("@practiceId", _practiceId));
				whereClause += " AND d.practice_id = @practiceId ";
			}

			// The CTE numbers each document's index_value rows by enc_id descending, so rn = 1
			// picks a single encounter per document. For example, rows (X,e1) and (X,e2) with e2
			// sorting higher keep only e2. The inner join on the page with sequence 1 drops
			// documents that have no first page. page_count counts pages not flagged deleted.
			var sql = string.Format(@";with iv as ( select document_id, enc_id, person_id, row_number() over (partition by document_id order by enc_id desc) rn from index_value where person_id = @personId ) select distinct pe.enc_timestamp, pe.enc_timestamp_tz, pe.parent_enc_id, dm.description as master_description, d.doc_number, d.document_id, d.create_timestamp, d.create_timestamp_tz, d.modify_timestamp, d.modify_timestamp_tz, d.description, pg.create_timestamp, pg.create_timestamp_tz, (select count(*) from page where document_id = d.document_id and delete_ind <> 'Y') as page_count, (select page_id from page where document_id = d.document_id and sequence_nbr = 1) as page_one_id ,iv.person_id, iv.enc_id from document d with (NOLOCK) inner join iv with (NOLOCK) on d.document_id = iv.document_id  inner join page pg with (NOLOCK) on d.document_id = pg.document_id AND pg.sequence_nbr = 1  left join patient_encounter pe with (NOLOCK) on iv.enc_id = pe.enc_id  inner join doc_type_mstr dm on d.doc_type_id = dm.doc_type_id {0}  order by pe.enc_timestamp, dm.description, d.doc_number DESC, d.description", whereClause);
			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				PatientIcsDocument[] documents;
				using (var dt = new SmartDataTable(sql, database, false, paramList.ToArray()))
				{
					var helper = new EntityHelper<PatientIcsDocument>(dt);
					documents = helper.ToArray();
				}

				// Each returned document triggers its own field and category queries on the same
				// open connection, so cost grows with the document count.
				foreach (var doc in documents)
				{
					var docParamList = new List<SmartParam>();
					docParamList.Add(new SmartParam("@docId", doc.IcsPatientDocumentId));
					// Reads the document's index values for the two named fields only; other
					// fields are not fetched.
					var docFieldSql = "SELECT m.description, v.value FROM doc_field_mstr m JOIN index_value v on v.doc_field_id = m.doc_field_id WHERE (m.description = 'Rendering Provider' or m.description = 'Date of Service') AND v.document_id = @docId ";

					using (var dtField = new SmartDataTable(docFieldSql, database, false, docParamList.ToArray()))
					{
						foreach (SmartRow dr in dtField)
						{
							// Upper-casing makes the match ignore letter case. Other descriptions
							// fall through untouched, and if a field has several rows, the last
							// one read wins.
							switch (dr["description"].GetString().ToUpper())
							{
								case "DATE OF SERVICE":
									doc.IcsDateOfService = dr["value"].GetDateTimeSafe();
									break;
								case "RENDERING PROVIDER":
									doc.ProviderId = dr["value"].GetSysGuid();
									break;
							}
						}
					}

					var docCategoryParamList = new List<SmartParam>();
					docCategoryParamList.Add(new SmartParam("@docId", doc.IcsPatientDocumentId));
					// Categories are assigned by document type: view_cat_assign_mstr.object_name
					// holds the doc_type_id as 36-character text, and categories flagged deleted
					// are excluded.
					var docCategorySql =
						"select c.cat_desc from document d JOIN page pg " +
							"ON ( pg.document_id = d.document_id AND pg.sequence_nbr = 1 ) " +
							"JOIN view_cat_assign_mstr cdt " +
							"ON ( cdt.object_name = convert(varchar(36), d.doc_type_id ) ) " +
							"JOIN view_categories_mstr c " +
							"ON ( c.cat_id = cdt.cat_id and c.delete_ind != 'Y' ) where d.document_id = @docId ";

					using (var dtCategory = new SmartDataTable(docCategorySql, database, false, docCategoryParamList.ToArray()))
					{
						foreach (SmartRow dr in dtCategory)
						{
							var category = dr["cat_desc"].GetString();

							// Loads the non-deleted categories assigned with object_type 'O'. A
							// type category is added to the document only if its description
							// appears in this list.
							var categorySql = "Select distinct vm.cat_id, vm.cat_desc from view_cat_assign_mstr va inner join view_categories_mstr vm on vm.cat_id=va.cat_id Where va.object_type='O' and vm.delete_ind <> 'Y' order by vm.cat_desc";

							using (var dt2 = new SmartDataTable(categorySql, database, false))
							{
								if (dt2.Count > 0)
								{
									foreach (SmartRow c in dtCategory)
									{
										var find = dt2.FindFirstRow("cat_desc", category);
										if (find != null)
										{
											// The Contains check keeps each description once in
											// the document's list.
											if (!doc.Categories.Contains(category))
											{
												doc.Categories.Add(category);
											}
										}
									}
								}
							}
						}
					}
				}

				return documents;
			}
		}

		/// <summary>
		/// Returns ICS documents for a person, limited to the given document type ids; the result
		/// includes sign-off status from patient_ics_images.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<PatientIcsDocument> GetPatientIcsDocuments(Guid personId, IEnumerable<Guid> allowedDocTypesIds)
		{
			// Builds a quoted, comma-separated id list; ids g1 and g2 give "'g1','g2'," and the
			// trim below removes the trailing comma.
			var sqlCommand = new StringBuilder();
			foreach (Guid allowedTypeId in allowedDocTypesIds)
			{
				sqlCommand.Append("'" + allowedTypeId + "',");
			}
			string allowedBusTypeIds;
			// With no ids the builder stays empty, and an empty list is returned without touching
			// the database.
			if (sqlCommand.Length > 1)
			{
				allowedBusTypeIds = sqlCommand.ToString().Trim(new[] { ',' });
			}

			else
			{
				return new List<PatientIcsDocument>();
			}

			// Type ids are embedded in the text while the person id is a parameter. The LEFT join
			// to patient_ics_images keeps documents that have no image record.
			var sql = "select pe.enc_timestamp, pe.enc_timestamp_tz, iv.enc_id, pe.parent_enc_id, dm.description, d.doc_number, d.document_id, d.description, i.signoff_status ,(select count(*) from page where document_id = d.document_id and delete_ind <> 'Y') as page_count, (select page_id from page where document_id = d.document_id and sequence_nbr = 1) as page_one_id from document d with (NOLOCK) inner join index_value iv with (NOLOCK) on d.document_id = iv.document_id left join patient_encounter pe with (NOLOCK) on iv.enc_id = pe.enc_id inner join doc_type_mstr dm on d.doc_type_id = dm.doc_type_id left outer join patient_ics_images i with (NOLOCK) on d.document_id = i.document_id where iv.person_id = (select person_id from person where person_id = @personId and d.delete_ind = 'N') and d.doc_type_id in (" + allowedBusTypeIds + ")order by pe.enc_timestamp, dm.description, d.doc_number DESC, d.description";

			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			using (var dt = new SmartDataTable(sql, database, false,
					new SmartParam("@personId", personId)))
			{
				var helper = new EntityHelper<PatientIcsDocument>(dt);
				var documents = helper.ToArray();
				return documents;
			}
		}

		/// <summary>
		/// Returns a person's images joined to their encounters, across all practices, with
		/// view-history categories attached by image id.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<PatientImage> GetPatientImages(Guid personId)
		{
			if (personId == Guid.Empty) { throw new ArgumentException("PersonId is required"); }

			// The comma joins act as inner joins: an image without a matching encounter for the
			// same person is dropped.
			var sqlCommand = "SELECT p.enterprise_id, p.practice_id, p.person_id, p.case_id, p.enc_timestamp, p.enc_timestamp_tz, p.enc_id, p.parent_enc_id, i.image_desc, i.image_id, i.signoff_status FROM patient_images i WITH (NOLOCK), patient_encounter p WITH (NOLOCK) WHERE i.person_id = @personId AND p.person_id = i.person_id AND p.enc_id = i.enc_id ORDER BY p.enc_timestamp, i.image_desc";

			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			using (var dt = new SmartDataTable(sqlCommand, database, false, new SmartParam("@personId", personId)))
			{
				var helper = new EntityHelper<PatientImage>(dt);
				var documents = helper.ToArray();

				// Now get the caregories
				var catSql = "select patimg.image_id, patimg.image_desc, vh.cat_id, vcm.cat_desc from patient_images patimg left join view_history vh on patimg.enc_id = vh.enc_id and patimg.orig_image_file = vh.[object_id] and vh.object_type = 'I' left join view_categories_mstr vcm on vh.cat_id = vcm.cat_id where patimg.person_id = @personId AND vcm.delete_ind <> 'Y'";
				var docCategories = new Dictionary<Guid, List<string>>();
				using (var dt1 = new SmartDataTable(catSql, database, false, new SmartParam("@personId", personId)))
				{
					foreach (SmartRow dr in dt1)
					{
						var docId = dr["image_id"].GetSysGuid();
						var cat = dr["cat_desc"].GetString();
						if (!string.IsNullOrEmpty(cat))
						{
							if (docCategories.ContainsKey(docId))
							{
								docCategories[docId].Add(cat);
							}
							else
							{
								docCategories.Add(docId, new List<string> { cat });
							}
						}
					}
				}

				// Lists are matched on the image Id; images without categories keep their mapped
				// value.
				documents.Where(d => docCategories.ContainsKey(d.Id)).Update(d => d.Categories = docCategories[d.Id]);

				return documents;
			}
		}

		/// <summary>
		/// Enterprise- and practice-scoped variant that also returns each image's create timestamp
		/// and its time zone reference.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<PatientImage> GetPatientImages(Guid personId, string enterpriseId, string practiceId)
		{
			if (personId == Guid.Empty) { throw new ArgumentException("PersonId is required"); }
			if (string.IsNullOrEmpty(enterpriseId)) { throw new ArgumentException("Enterprise ID is required"); }
			if (string.IsNullOrEmpty(practiceId)) { throw new ArgumentException("Practice ID is required"); }

			// Enterprise, practice and person must match on both the image and the encounter, in
			// addition to the shared enc_id.
			var sqlCommand = "SELECT p.enterprise_id, p.practice_id, p.person_id, p.case_id, p.enc_timestamp, p.enc_timestamp_tz, p.enc_id, p.parent_enc_id, i.image_desc, i.image_id, i.signoff_status, i.create_timestamp, i.create_timestamp_tz FROM patient_images i WITH (NOLOCK), patient_encounter p WITH (NOLOCK) WHERE i.enterprise_id = p.enterprise_id AND i.practice_id = p.practice_id AND i.person_id = p.person_id AND p.enterprise_id = @enterpriseId AND p.practice_id = @practiceId AND p.person_id = @personId AND p.enc_id = i.enc_id ORDER BY p.enc_timestamp, i.image_desc";

			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				PatientImage[] images;
				using (var dt =
					new SmartDataTable(
						sqlCommand,
						database, false, new SmartParam("@enterpriseId", enterpriseId),
						new SmartParam("@practiceId", practiceId),
						new SmartParam("@personId", personId)))
				{
					var helper = new EntityHelper<PatientImage>(dt);
					images = helper.ToArray();
				}

				// Now get the caregory
				var catSql =
					@"select patimg.image_id, patimg.image_desc, vh.cat_id, vcm.cat_desc from
                            patient_images patimg left join view_history vh
                            on 
                            patimg.enc_id = vh.enc_id 
                            and patimg.orig_image_file = vh.[object_id]
                            and vh.object_type = 'I'
                            left join view_categories_mstr vcm
                            on vh.cat_id = vcm.cat_id
                            where patimg.person_id = @personId AND patimg.enterprise_id = @enterpriseId AND patimg.practice_id = @practiceId AND vcm.delete_ind <> 'Y'";
				var docCategories = new Dictionary<Guid, List<string>>();
				using (var dt1 = new SmartDataTable(catSql, database, false,
					new SmartParam("@personId", personId),
					new SmartParam("@enterpriseId", enterpriseId),
					new SmartParam("@practiceId", practiceId)))
				{
					foreach (SmartRow dr in dt1)
					{
						var docId = dr["image_id"].GetSysGuid();
						var cat = dr["cat_desc"].GetString();
						if (!string.IsNullOrEmpty(cat))
						{
							if (docCategories.ContainsKey(docId))
							{
								docCategories[docId].Add(cat);
							}
							else
							{
								docCategories.Add(docId, new List<string> { cat });
							}
						}
					}
				}

				images.Where(d => docCategories.ContainsKey(d.Id)).Update(d => d.Categories = docCategories[d.Id]);

				return images;
			}
		}

		/// <summary>
		/// Looks up where a page's file is stored; returns null when no page has that id.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public FileProperty GetPage(Guid pageId)
		{
			if (pageId == Guid.Empty) { throw new ArgumentException("PageID is required"); }

			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			using (var dt = new SmartDataTable("SELECT location, sub_location, file_name from page WHERE PAGE_ID = @pageId",
					database, new SmartParam("@pageId", pageId)))
			{
				// Only the first row is used if several match.
				if (dt.Count > 0)
				{
					var row = dt[0];
					return new FileProperty
					{
						Location = row["location"].GetString(),
						SubLocation = row["sub_location"].GetString(),
						FileName = row["file_name"].GetString()
					};
				}
				return null;
			}
		}

		/// <summary>
		/// Finds a page by document and sequence number. The document queries above treat sequence
		/// 1 as the first page. A missing sequence returns null rather than throwing.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public FileProperty GetPage(Guid documentId, int sequence)
		{
			if (documentId == Guid.Empty) { throw new ArgumentException("DocumentID is required"); }

			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			using (var dt =
					new SmartDataTable(
						"SELECT location, sub_location, file_name from page WHERE document_id = @documentId and sequence_nbr = @sequence",
						database, new SmartParam("@documentId", documentId), new SmartParam("@sequence", sequence)))
			{
				if (dt.Count > 0)
				{
					var row = dt[0];
					return new FileProperty
					{
						Location = row["location"].GetString(),
						SubLocation = row["sub_location"].GetString(),
						FileName = row["file_name"].GetString()
					};
				}
				return null;
			}
		}

		/// <summary>
		/// Inserts one EMR signature preference row for an image, using the instance's enterprise,
		/// practice, user and timezone context.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public void AddEmrImageSignatureAnnotation(Guid imageId, string preferenceString)
		{
			using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				// Only ReferenceId is used, to fill the two _tz columns; it is derived from the
				// database server's clock and _timezone.
				var serverDateTime = new ServerDateTime(client.TimeZoneDbHelper, client.TimeZoneDbHelper.ServerNow, _timezone);

				// The 1=2 filter returns no rows but still gives the table's columns, so NewRow
				// has the right shape and Update inserts just the added row.
				using (var dt = new SmartDataTable("select * from imaging_preferences where 1=2", client))
				{
					// The timestamps come from this process's local clock, while the _tz reference
					// comes from the server time helper; create and modify get the same value.
					var now = DateTime.Now;
					var row = dt.NewRow();

					row["enterprise_id"] = new SmartValue(_enterpriseId);
					row["practice_id"] = new SmartValue(_practiceId);
					// A fresh id on every call means repeated calls add rows instead of replacing
					// them. GetEHRProviderSignaturePreference reads the newest by
					// create_timestamp.
					row["ipreference_id"] = new SmartValue(Guid.NewGuid());
					// The image id goes into item_id, one of the two columns the preference lookup
					// can filter on.
					row["item_id"] = new SmartValue(imageId);
					row["preference_type"] = new SmartValue(EmrSignaturePreferenceId);
					row["preference"] = new SmartValue(preferenceString);
					row["created_by"] = new SmartValue(_userId);
					row["modified_by"] = new SmartValue(_userId);
					row["create_timestamp"] = new SmartValue(now);
					row["modify_timestamp"] = new SmartValue(now);
					row["page_number"] = new SmartValue(0);
					row["create_timestamp_tz"] = new SmartValue(serverDateTime.ReferenceId);
					row["modify_timestamp_tz"] = new SmartValue(serverDateTime.ReferenceId);

					dt.Add(row);
					dt.Update();
				}
			}
		}

		/// <summary>
		/// Inserts one ICS annotation row holding the given blob for a document page, stamped with
		/// the instance user and timezone context.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public void AddIcsImageSignatureAnnotation(Guid documentId, System.Guid pageId, byte[] annotationBlob)
		{
			using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				var serverDateTime = new ServerDateTime(client.TimeZoneDbHelper, client.TimeZoneDbHelper.ServerNow, _timezone);

				// Same empty-schema technique as the EMR insert: the 1=2 filter yields the column
				// layout, and Update writes the single new row.
				using (var dt = new SmartDataTable("select * from ics_annotation where 1=2", client))
				{
					var now = DateTime.Now;
					var row = dt.NewRow();

					row["annotation_id"] = new SmartValue(Guid.NewGuid());
					row["document_id"] = new SmartValue(documentId);
					row["page_id"] = new SmartValue(pageId);
					row["page_number"] = new SmartValue(0);
					row["annotation_blob"] = new SmartValue(annotationBlob);
					row["create_timestamp"] = new SmartValue(now);
					row["created_by"] = new SmartValue(_userId);
					row["modify_timestamp"] = new SmartValue(now);
					row["modified_by"] = new SmartValue(_userId);
					row["create_timestamp_tz"] = new SmartValue(serverDateTime.ReferenceId);
					row["modify_timestamp_tz"] = new SmartValue(serverDateTime.ReferenceId);

					dt.Add(row);
					dt.Update();
				}
			}
		}

		/// <summary>
		/// Returns the database server's current time, adjusted through ServerDateTime with
		/// _timezone and formatted with a fixed pattern that callers parsing the text depend on.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public string GetServerDateTime()
		{
			using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				var serverDateTime = new ServerDateTime(client.TimeZoneDbHelper, client.TimeZoneDbHelper.ServerNow, _timezone);

				return serverDateTime.ToString("MM/dd/yyyy hh:mm:ss tt Z");
			}
		}

		/// <summary>
		/// Reads the annotation display and signature settings stored for the instance's _userId.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public AnnotationPreferences GetAnnotationPreferences()
		{
			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				var sql =
					@"SELECT annotation_font_size,
       annotation_font,
       annotation_color,
       single_click_signature_ind,
       disable_signature_warning_ind,
       spool_each_page_ind,
       default_watermark_text_ind,
       default_watermark_text 
FROM epm_user_pref WHERE user_id = @userId";
				using (var dt = new SmartDataTable(sql, database, new SmartParam("@userId", _userId)))
				{
					var helper = new EntityHelper<AnnotationPreferences>(dt);
					// SingleOrDefault yields the default for the entity type when the user has no
					// preferences row.
					return helper.SingleOrDefault();
				}
			}
		}

		/// <summary>
		/// Returns the most recent EMR signature preference string stored for an image.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public string GetEHRProviderSignaturePreference(Guid imageId)
		{
			var tableName = "imaging_preferences";
			var columnNames = new[] { "image_id" };
			var validator = new DatabaseSchemaValidator();
			// If the table has an image_id column it is used; otherwise the lookup uses item_id,
			// the column AddEmrImageSignatureAnnotation fills.
			var columnName = validator.ValidateTableSchema(tableName, columnNames) ? "image_id" : "item_id";
			// TOP(1) with create_timestamp descending picks the newest row when an image has
			// several signature preferences.
			var sql = $"SELECT TOP(1) preference FROM {tableName} WHERE {columnName} = '{imageId}' AND preference_type = '{EmrSignaturePreferenceId}' ORDER BY create_timestamp DESC";
			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			using (var command = database.CreateDBCommand(sql))
			{
				return (string)command.ExecuteScalar();
			}
		}

		/// <summary>
		/// Derives a document's page count from the highest page sequence number rather than by
		/// counting rows.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public int GetPageCount(Guid documentId)
		{
			if (documentId == Guid.Empty) { throw new ArgumentException("DocumentID is required"); }

			using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				var param = new List<SmartParam> { new SmartParam("@documentId", documentId, DBCommand.DbDataTypes.GUID, ParameterDirection.Input) };
				// max() returns a single value, which is null when the document has no pages.
				var countVal = database.ExecuteSmartValue("select max(sequence_nbr) from page where document_id = @documentId", param.ToArray());

				// Defaults to 1, so a document with no pages, or a null maximum, reports one page;
				// sequences 1, 2 and 3 give 3.
				var count = 1;
				if (countVal != null && countVal.Value != null)
				{
					// string.Concat turns the returned value into text for parsing. If parsing
					// fails, TryParse sets count to 0 rather than keeping 1.
					int.TryParse(string.Concat(countVal.Value), out count);
				}


				return count;
			}
		}
	}
}
