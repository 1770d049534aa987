/*
 * Holds a learner's profile (first and last name, age, gender) and owns three mandatory one-to-one
 * children: math options, vocabulary options and vocabulary, plus a one-to-many list of tasks.
 * Task and item code reaches the math options by walking up to this project. ProjectContext is the
 * parent cast to SztProjectContext, or null when the parent has another type.
 */
using System.Collections.Generic;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.FFrx.MetaUtils.ExtApi;

namespace AlveFen.Product.Schulzeit.Model
{
	[Entity]
	public class SztProject : DataObject
	{
		public SztProjectContext ProjectContext
		{
			get
			{
				return Parent as SztProjectContext;
			}
		}

		[Column(IsPersistent = true)]
		public string FirstName { get; protected set; }

		[Column(IsPersistent = true)]
		public string LastName { get; protected set; }

		[Column(IsPersistent = true)]
		public int Age { get; protected set; }

		[Column(IsPersistent = true)]
		public SztGender Gender { get; protected set; }

		[OneToOne(IsMandatory = true, IsPersistent = true)]
		public SztMathOptions MathOptions { get; protected set; }

		[OneToOne(IsMandatory = true, IsPersistent = true)]
		public SztVocabularyOptions VocabularyOptions { get; protected set; }
		
		[OneToOne(IsMandatory = true, IsPersistent = true)]
		public SztVocabulary Vocabulary { get; protected set; }

		[OneToMany(IsPersistent = true)]
		public IEnumerable<SztTask> Tasks { get; protected set; }
		
		/// <summary>
		/// After base initialization, each owned child that is still missing is inserted through
		/// the meta session with this project passed in. Children that already exist are left
		/// untouched.
		/// </summary>
		protected override void DoInitialize()
		{
			base.DoInitialize();
			if (MathOptions == null)
			{
				MetaSession.InsertReferenceInstance<SztMathOptions>(this);
			}
			if (VocabularyOptions == null)
			{
				MetaSession.InsertReferenceInstance<SztVocabularyOptions>(this);
			}
			if (Vocabulary == null)
			{
				MetaSession.InsertReferenceInstance<SztVocabulary>(this);
			}
		}
	}
}
