/*
 * Groups eight bool view rights, and a new instance has every one of them false.
 * PersonnelLoginResponseModel carries this type as its Rights.
 */
namespace MinoTo
{
    public class PayStubPersonnelAccessRights
    {
        public bool CanViewNormalPayStub { get; set; }
        public bool CanViewDailyPayStub { get; set; }
        public bool CanViewDelayedPayStub { get; set; }
        public bool CanViewLastHokmHoghooghi { get; set; }
        public bool CanViewAllHokmHoghooghi { get; set; }
        public bool CanViewLoans { get; set; }
        public bool CanViewVacations { get; set; }
        public bool CanViewMissions { get; set; }
    }
}
