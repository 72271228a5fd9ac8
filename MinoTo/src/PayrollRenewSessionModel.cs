/*
 * Carries the same PersonnelId and SessionId pair that also begins PayrollSession.
 */
using System;

namespace MinoTo
{
    public class PayrollRenewSessionModel
    {
        public int PersonnelId { get; set; }
        public Guid SessionId { get; set; }
    }
}
