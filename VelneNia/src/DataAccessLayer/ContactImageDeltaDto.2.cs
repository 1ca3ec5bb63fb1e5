/*
 * Lists added, updated and deleted-by-id contact images; the lists start null, and there is no
 * refresh flag.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
	public class ContactImageDeltaDto
    {
        public List<ContactImage> AddedContactImages { get; set; }

        public List<ContactImage> UpdatedContactImages { get; set; }

        public List<string> DeletedContactImageIds { get; set; }
    }
}
