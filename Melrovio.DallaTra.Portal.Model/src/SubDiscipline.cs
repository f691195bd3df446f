/*
 * Links a sub-discipline row to its parent discipline by ID and by reference.
 */
using Melrovio.DallaTra.Portal.Model;
using System;

namespace Melrovio.DallaTra.Portal.Model
{
    public class SubDiscipline:Table
    {
        public Guid? IDDiscipline { get; set; }
        public Discipline discipline{ get; set; }
    }
}
