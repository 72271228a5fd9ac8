/*
 * Gathers one person's full profile: identity and contact fields, documents, service dates,
 * addresses, a PrsBody record, and arrays of experiences, educations, family members and courses.
 * All values are plain settable properties, with no checks and no derived data.
 */
using System;

namespace MinoTo
{
    public class PersonnelInfo
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
        public string Family { get; set; }
        public string FatherName { get; set; }
        public string ShenasnamehNum { get; set; }
        /// <summary>
        /// Unset DateTime fields such as BirthDate, NezamStart and NezamEnd hold DateTime.MinValue
        /// rather than null, so a missing date cannot be told apart from that value.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public string BirthLocation { get; set; }
        public string RegLocation { get; set; }
        public string Nationality { get; set; }
        public string Degree { get; set; }
        public string Gender { get; set; }
        public string Religion { get; set; }
        public string MarriageStatus { get; set; }
        public string NationalCode { get; set; }
        public string Email { get; set; }
        public string ShenasnamehSerial { get; set; }
        public string PrsMobileNo { get; set; }
        public string PhoneNo { get; set; }
        public string FaxNo { get; set; }
        public string PassNum { get; set; }
        public string DrvLicNum { get; set; }
        public string HouseCondition { get; set; }
        public string Major { get; set; }
        public string NezamVazifeh { get; set; }
        public DateTime NezamStart { get; set; }
        public DateTime NezamEnd { get; set; }
        public string PostAddress { get; set; }
        public string PostCode { get; set; }
        public string PrsCountry { get; set; }
        public string CardNo { get; set; }
        public bool ShouldChangePassword { get; set; }

        /// <summary>
        /// The nested record and each array stay null until assigned, so for callers an empty array
        /// and a missing one are different states.
        /// </summary>
        public PrsBody PrsBody { get; set; }
        public PrsExperience[] Experiences { get; set; }
        public PrsEducation[] Educations { get; set; }
        public PrsFamily[] FamilyMembers { get; set; }
        public PrsCourse[] Courses { get; set; }
    }
}
