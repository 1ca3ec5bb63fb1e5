/*
 * Read-only typed views a response parser exposes: relations, to-do items, and project and to-do
 * deltas.
 */
using System.Collections.Generic;
using VelneNia.DataAccessLayer;


namespace VelneNia.DependencyInterfaces
{
    public interface IResponseParser
    {
        List<TangoRelation> EntityRelations { get; }
        ProjectsDeltaDto ProjectDelta { get; }
        List<ToDos> ToDos { get; }
        ToDosDeltaDto ToDosDelta { get; }
    }

}
