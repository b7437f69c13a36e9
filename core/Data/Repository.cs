namespace Peltafen.Compliance.Data
{
    /// <summary>
    /// A data repository offered in the navigation: its name, how it shows and whether its feature lets it show.
    /// </summary>
    public class Repository
    {
        public Repository(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string DisplayName { get; set; }

        public string IconName { get; set; }

        public int Position { get; set; }

        public string PermissionName { get; set; }

        public bool HasSequentialIdentificator { get; set; }

        public bool HasAutonumericIdentificator { get; set; }

        public bool IsNavigationEnabled { get; set; }

        public string ID { get; set; }

        public RepositoryColumns Columns { get; set; } = new RepositoryColumns();
    }
}
