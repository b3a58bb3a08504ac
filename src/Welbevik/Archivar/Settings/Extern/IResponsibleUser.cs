/*
 * Data contracts for a responsible user (id, name, email, filter and send-email flags,
 * departments) and for a department identified by id and name.
 */
using System.Collections.Generic;
using Welbevik.Framework.Collections;

namespace Welbevik.Archivar.Settings.Extern
{
    public interface IResponsibleUser
    {
        int Id { get; set; }
        string Name { get; set; }
        string Email { get; set; }
        
        bool IsFilteredOut { get; set; }
        bool SendEmail { get; set; }
        
        IEnumerable<IResponsibleUserDepartment> Departments { get; set; }
    }

    public interface IResponsibleUserDepartment
    {
        int Id { get; set; }
        string Name { get; set; }
    }
}
