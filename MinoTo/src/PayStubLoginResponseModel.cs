/*
 * Carries identity fields: Id, Code, names, ShenasnamehNum and BirthDate. Unlike the other login
 * models, it has no session or token fields.
 */
using System;

namespace MinoTo
{
    public class PayStubLoginResponseModel
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
        public string Family { get; set; }
        public string FatherName { get; set; }
        public string ShenasnamehNum { get; set; }
        public DateTime BirthDate { get; set; }
    }
}
