/*
 * Names a function that supplies a value for one report parameter, with its return type and call
 * point. Its arguments are held in urValueProviderParams, which is null until assigned.
 */
namespace MinoTo
{
    public class URValueProvider
    {
        #region Properties
        public int ReportId { get; set; }
        public int ParamId { get; set; }
        public string Name { get; set; }
        public string FuncName { get; set; }
        public string ReturnType { get; set; }
        public int CallPoint { get; set; }
        public string PDesc { get; set; }
        #endregion
        #region ReadOnlyProps
        public URValueProviderParam[] urValueProviderParams { get; set; }
        #endregion

    }
}
