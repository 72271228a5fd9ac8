/*
 * Carries one product info record: its shift, station, user and status fields plus the orders
 * chosen for it. All of these are plain settable properties with no logic.
 */
using System;
using System.Collections.Generic;

namespace MinoTo
{
    public class POMProductInfoModel
    {
        public int Id { get; set; }
        public int PInfoNo { get; set; }
        public int ShiftId { get; set; }
        public string ShiftName { get; set; }
        public int StationId { get; set; }
        public string StationName { get; set; }
        public int LayoutId { get; set; }
        public DateTime DDate { get; set; }
        public string SRDesc { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int Status { get; set; }
        public int FPId { get; set; }
        public int EndProductMainId { get; set; }
        public string POName { get; set; }
        public int DisableInputMaterial { get; set; }
        /// <summary>
        /// Holds whole POMOrderModel entries rather than bare ids, and stays null until something
        /// assigns it.
        /// </summary>
        public List<POMOrderModel> OrderIdSelected { get; set; }
    }
}
