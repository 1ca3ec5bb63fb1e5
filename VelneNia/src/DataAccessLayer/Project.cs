// Project.cs

using System;
using System.Collections.Generic;
using System.Linq;
using VelneNia.IonicRelated;
using Xamarin.Forms;

namespace VelneNia.DataAccessLayer
{
	/// <summary>
	/// Represents a view for an Fentenia Project.
	/// </summary>
	public class Project : DocketableEntity
	{
		#region Instance Properties

		/// <summary>
		/// Gets or sets the Project Manager.
		/// </summary>
		/// <value>
		/// The project manager.
		/// </value>
		public string ProjectManager { get; set; }

		/// <summary>
		/// Gets or sets the Project Lead.
		/// </summary>
		/// <value>
		/// The project lead.
		/// </value>
		public string ProjectLead { get; set; }

		/// <summary>
		/// Gets or sets the Current Status.
		/// </summary>
		/// <value>
		/// The current status.
		/// </value>
		public string CurrentStatus { get; set; }

		/// <summary>
		/// Gets or sets the Current Status Note.
		/// </summary>
		/// <value>
		/// The current status note.
		/// </value>
		public string CurrentStatusNote { get; set; }

		/// <summary>
		/// Gets or sets the Current Status Due Date.
		/// </summary>
		/// <value>
		/// The Current Status Due date
		/// </value>
		public DateTime CurrentStatusDueDate { get; set; }

		/// <summary>
		/// Gets or sets the Due Date.
		/// </summary>
		/// <value>
		/// The project due date.
		/// </value>
		public DateTime DueDate { get; set; }

		/// <summary>
		/// Gets or sets the Ext1.
		/// </summary>
		/// <value>
		/// The Ext1.
		/// </value>
		public DateTime Ext1 { get; set; }

		/// <summary>
		/// Gets or sets the Ext2.
		/// </summary>
		/// <value>
		/// The Ext2.
		/// </value>
		public DateTime Ext2 { get; set; }

		/// <summary>
		/// Gets or sets the recieved date.
		/// </summary>
		/// <value>
		/// The received date.
		/// </value>
		public DateTime RecievedDate { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this project has been completed.
		/// </summary>
		/// <value>
		/// A value indicating the completed status.
		/// </value>
		public bool Completed { get; set; }

		/// <summary>
		/// Gets or sets the completed date.
		/// </summary>
		/// <value>
		/// The completed date.
		/// </value>
		public DateTime CompletedDate { get; set; }

		/// <summary>
		/// Gets or sets the budget hours.
		/// </summary>
		/// <value>The budget hours.</value>
		public double BudgetHrs { get; set; }

		/// <summary>
		/// Gets or sets the budget fee.
		/// </summary>
		/// <value>The budget fee.</value>
		public double BudgetFee { get; set; }

		/// <summary>
		/// Gets or sets the budget delivery.
		/// </summary>
		/// <value>The budget delivery.</value>
		public DateTime BudgetDelivery { get; set; }

		/// <summary>
		/// Gets or sets the actual hours.
		/// </summary>
		/// <value>The actual hours.</value>
		public double ActualHrs { get; set; }

		/// <summary>
		/// Gets or sets the actual fee.
		/// </summary>
		/// <value>The actual fee.</value>
		public double ActualFee { get; set; }

		/// <summary>
		/// Gets or sets the actual delivery.
		/// </summary>
		/// <value>The actual delivery.</value>
		public DateTime ActualDelivery { get; set; }

		/// <summary>
		/// Gets or sets the completed steps
		/// </summary>
		/// <value>The completed steps.</value>
		public int CompletedSteps { get; set; }

		/// <summary>
		/// Gets or sets the total steps
		/// </summary>
		/// <value>The total steps.</value>
		public int TotalSteps { get; set; }

		#endregion Instance Properties

		/// <summary>
		/// Initializes a new instance of the <see cref="Project"/> class.
		/// </summary>
		public Project()
		{
		}

		public static void CreateDatabaseStructure()
		{
			Database.GetInstance().DatabaseConnection.CreateTable<Project>();
		}

		public static void ClearDatabaseStructure()
		{
			// All stored projects are lost when the table is dropped; CreateDatabaseStructure must
			// run before further use.
			Database.GetInstance().DatabaseConnection.DropTable<Project>();
		}

		public static void MigrateDatabaseStructure()
		{
			// MigrateTable brings the existing table in line with the current set of properties.
			Database.GetInstance().DatabaseConnection.MigrateTable<Project>();
		}

		public static List<Project> GetProjects()
		{
			List<Project> projects = new List<Project>();

			// SQLite.Net connections are shared, so every read and write goes through the same
			// DatabaseLock. The lock is taken again inside nested calls, which works because
			// Monitor locks are re-entrant on the same thread.
			lock (Database.GetInstance().DatabaseLock)
			{
				projects = Database.GetInstance().DatabaseConnection.Table<Project>().ToList();
			}

			return projects;
		}

		public static List<Project> GetProjectsWithRelations(List<TangoRelation> relations)
		{
			List<Project> projects = new List<Project>();

			lock (Database.GetInstance().DatabaseLock)
			{
				foreach (TangoRelation relation in relations)
				{
					Project project = null;

					// When both sides are projects, only the right side is used. When a relation
					// holds both identifiers, the external identifier is tried first and the local
					// identifier is the fallback.
					if (relation.RightEntityType == EntityTypes.Project)
					{
						if (relation.RightEntityExternalIdentifier != null)
						{
							project = GetProjectWithExternalIdentifier(relation.RightEntityExternalIdentifier);
						}
						else if (relation.RightEntityIdentifier != null)
						{
							project = GetProjectWithIdentifier(relation.RightEntityIdentifier);
						}
					}
					else if (relation.LeftEntityType == EntityTypes.Project)
					{
						if (relation.LeftEntityExternalIdentifier != null)
						{
							project = GetProjectWithExternalIdentifier(relation.LeftEntityExternalIdentifier);
						}
						else if (relation.LeftEntityIdentifier != null)
						{
							project = GetProjectWithIdentifier(relation.LeftEntityIdentifier);
						}
					}
					if (project != null)
					{
						// Rows flagged with a Deleted delta stay in the table until synced, so
						// they are filtered here. The delta list is re-read for every relation, so
						// cost grows with the relation count.
						if (!EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Project, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == project.Identifier))
						{
							projects.Add(project);
						}
					}
				}
			}

			return projects;
		}

		/// <summary>
		/// Inserts the specified <see cref="Project"/> into the database.
		/// </summary>
		/// <param name="project">The <see cref="Project"/>.</param>
		public static void InsertProject(Project project)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				// A locally created project gets a new GUID as its Identifier. Projects that
				// arrive with an Identifier keep it.
				if (project.Identifier == null)
				{
					project.Identifier = Guid.NewGuid().ToString();
				}

				Database.GetInstance().DatabaseConnection.Insert(project);
			}
		}

		/// <summary>
		/// Adds a list of projects.
		/// </summary>
		/// <param name="projects">The list of projects.</param>
		public static void InsertProject(List<Project> projects)
		{
			if (projects == null)
			{
				throw new ArgumentNullException(nameof(projects));
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				// Unlike the single insert, no Identifier is generated here, so every item must
				// already carry one.
				Database.GetInstance().DatabaseConnection.InsertAll(projects);
			}
		}

		/// <summary>
		/// Updates the specified <see cref="Project"/>.
		/// </summary>
		/// <param name="project">The <see cref="Project"/>.</param>
		public static void UpdateProject(Project project)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				Database.GetInstance().DatabaseConnection.Update(project);
			}
		}

		/// <summary>
		/// Inserts or updates the specified <see cref="Project"/> into the database.
		/// </summary>
		/// <param name="project">The <see cref="Project"/>.</param>
		public static void UpsertProject(Project project)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			// The match is made on ExternalIdentifier only. This throws ArgumentNullException when
			// the incoming project has no external identifier, so a purely local project cannot be
			// upserted.
			Project storedProject = GetProjectWithExternalIdentifier(project.ExternalIdentifier);

			if (storedProject == null)
			{
				// InsertProject takes the lock on its own, and the lookup above releases it first.
				// A concurrent upsert of the same external key could therefore insert twice.
				InsertProject(project);
				return;
			}
			else
			{
				// The stored local Identifier is copied over because Update matches rows by
				// primary key. Without it, the update would target a row that doesn't exist and
				// change nothing.
				project.Identifier = storedProject.Identifier;
				project.LastModified = DateTime.UtcNow;
				UpdateProject(project);
				return;
			}
		}

		/// <summary>
		/// Deletes the specified <see cref="Project"/> from the database.
		/// </summary>
		/// <param name="project">The <see cref="Project"/>.</param>
		public static void DeleteProject(Project project)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			lock (Database.GetInstance().DatabaseLock)
			{
				Database.GetInstance().DatabaseConnection.Delete(project);
			}
		}

		/// <summary>
		/// Deletes all projects from the database.
		/// </summary>
		public static void DeleteAll()
		{
			lock (Database.GetInstance().DatabaseLock)
			{
				// The non-null predicate matches every row that has an Identifier, which clears
				// the table while keeping its structure.
				Database.GetInstance().DatabaseConnection.Table<Project>().Delete(item => item.Identifier != null);
			}
		}

		/// <summary>
		/// Gets an project with an identifier.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <returns><see cref="Project"/></returns>
		public static Project GetProjectWithIdentifier(string identifier)
		{
			// A null key throws instead of returning null, so callers must check the relation
			// identifiers before calling.
			if (identifier == null)
			{
				throw new ArgumentNullException(nameof(identifier));
			}

			Project project = null;

			lock (Database.GetInstance().DatabaseLock)
			{
				IEnumerable<Project> storedProjects = from storedProject in Database.GetInstance().DatabaseConnection.Table<Project>()
													  where storedProject.Identifier.Equals(identifier)
													  select storedProject;

				// The query is run once by FirstOrDefault and again by First. The result is null
				// when no row matches.
				if (storedProjects.FirstOrDefault() != null)
				{
					project = storedProjects.First();
				}
			}

			return project;
		}

		/// <summary>
		/// Gets an project with an external identifier.
		/// </summary>
		/// <param name="externalIdentifier">The external identifier.</param>
		/// <returns><see cref="Project"/></returns>
		public static Project GetProjectWithExternalIdentifier(string externalIdentifier)
		{
			if (externalIdentifier == null)
			{
				throw new ArgumentNullException(nameof(externalIdentifier));
			}

			Project project = null;

			lock (Database.GetInstance().DatabaseLock)
			{
				IEnumerable<Project> storedProjects = from storedProject in Database.GetInstance().DatabaseConnection.Table<Project>()
													  where storedProject.ExternalIdentifier.Equals(externalIdentifier)
													  select storedProject;

				if (storedProjects.FirstOrDefault() != null)
				{
					project = storedProjects.First();
				}
			}

			return project;
		}

		public static void GetProjectRelations(string identifier)
		{
			// Only relations with the given contact on the left and a project on the right are
			// read, so the project key is taken from the right side.
			List<TangoRelation> relations = TangoRelation.GetRelationsWithLeftIdentifier(identifier, EntityTypes.Contact, EntityTypes.Project);
			List<Project> projects = new List<Project>();

			if (relations.Count > 0)
			{
				foreach (var relation in relations)
				{
					// The local identifier is used when present, otherwise the external identifier.
					// Unlike GetProjectsWithRelations, deleted deltas are not consulted here.
					Project project = null;
					if (relation.RightEntityIdentifier != null)
					{
						project = GetProjectWithIdentifier(relation.RightEntityIdentifier);
					}
					else if (relation.RightEntityExternalIdentifier != null)
					{
						project = GetProjectWithExternalIdentifier(relation.RightEntityExternalIdentifier);
					}

					if (project != null)
					{
						projects.Add(project);
					}
				}
			}

			// The result is always reported as successful, including an empty list when the
			// contact has no projects.
			IonicCallback.GetProjectRelations(true, projects, identifier);
		}
	}
}
