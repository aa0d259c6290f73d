/*
 * Holds one employee's record as a plain data object with settable properties. It covers identity,
 * personal and contact details, contract and insurance terms, and the employment type, education
 * and department the employee belongs to, each kept as an id next to its display name. No member
 * has logic, so nothing here checks these values or keeps them consistent. Whatever fills the
 * object decides them. It implements IEntity and IEntity<int>, with Id as the int key.
 */
namespace Garveno.ProductionClient.Models
{
    using System;
    using Garveno.Client.Models;

    public class Employee : IEntity, IEntity<int> 
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string ErpCode { get; set; }
        public bool Gender { get; set; }
        public DateTime Birthdate { get; set; }
        public string Photo { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Position { get; set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime? EntryTime { get; set; }
        public DateTime? LeaveTime { get; set; }
        public string IdCardNumber { get; set; }
        public string Ethnicity { get; set; }
        public string TechnicalWork { get; set; }
        public string Birthplace { get; set; }
        public string Discipline { get; set; }
        public string GraduatedSchool { get; set; }
        public int LaborContractSigningTimes { get; set; }            
        public DateTime? LaborContractBeginTime { get; set; }
        public DateTime? LaborContractEndTime { get; set; }
        public int LaborContractPeriod { get; set; }
        public string ProductionLine { get; set; }        
        public bool HasSocialInsurance { get; set; }
        public bool HasHousingFund { get; set; }
        public string ProbationaryPeriod { get; set; }
        public bool IsMarried { get; set; }
        /// <summary>
        /// EmploymentTypeId and EducationId are nullable and DepartmentId is not, so the department
        /// reference is the only one that must always hold a value.
        /// </summary>
        public int? EmploymentTypeId { get; set; }
        public string EmploymentTypeName { get; set; }
        public int? EducationId { get; set; }
        public string EducationName { get; set; }
        public int DepartmentId { get; set; }
        public string DepartmentCode { get; set; }
        public string DepartmentName { get; set; }
        public string CreateBy { get; set; }
        public DateTime CreateTime { get; set; }
        public string CreateUserName { get; set; }
        public string UpdateBy { get; set; }
        public DateTime? UpdateTime { get; set; }
        public string UpdateUserName { get; set; }

        /// <summary>
        /// Age and GenderName are stored values, not computed ones. Changing Birthdate or Gender
        /// leaves them as they were.
        /// </summary>
        public int Age { get; set; }
        public string GenderName { get; set; }

    }
}
