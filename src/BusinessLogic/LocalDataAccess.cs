/*
 * Keeps a local SQLite database of ministries, areas, members, photos, activities, registrants and
 * attendance, and offers read and save methods over it. Callers construct the class, which creates
 * the file if needed, then call OpenConnection, which also creates or migrates the schema,
 * rebuilds indexes when a stored marker differs and reseeds the ministry rows; every other method
 * needs that open connection. Reads go through ExecuteReader or ExecuteScalar and return rows as
 * column-name dictionaries. Writes are built as lists of query-and-parameter dictionaries, mostly
 * through Upsert, and ExecuteNonQuery runs each list in one transaction unless auto-commit is
 * asked for. Public methods catch exceptions, print them to the console and return a neutral value
 * such as false, -1, 0, an empty string or collection, or null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;

namespace BusinessLogic
{
    /// <summary>
    /// Not public, so only code in its own assembly can use it. One instance wraps one connection,
    /// and the LAST_INSERT_ROWID reads in SaveActivity and SaveAttendance depend on running on that
    /// same connection.
    /// </summary>
    class LocalDataAccess
    {

        /// <summary>
        /// Created by the constructor and left unopened; every query method builds its commands on
        /// it, so OpenConnection must succeed before any read or write. Stays null if the
        /// constructor failed.
        /// </summary>
        SqliteConnection scon_connection;

        /// <summary>
        /// Used by SaveAttendance to tell a member ID from a card number. The first alternative,
        /// anchored at both ends, is an optional S, H, Y or K, then I, P or M, then M, a dash, 20
        /// and two digits, a dash and six digits; YPM-2031-004512 matches it. The second
        /// alternative is PUB- followed by eleven characters from its class.
        /// </summary>
        readonly string STR_REGEX_MEMBERID = @"(^[SHYK]?[IPM][M]-20\d{2}-\d{6}$)|(PUB-[A-F|0-9]{11})";

        /// <summary>
        /// Takes a file path, by default data.db relative to the working directory. Creates an
        /// empty database file when none exists, then prepares the connection without opening it.
        /// </summary>
        public LocalDataAccess( string str_filename = "data.db" )
        {
            try
            {
                if ( !System.IO.File.Exists( str_filename ) )
                {
                    SqliteConnection.CreateFile( str_filename );
                }

                scon_connection = new SqliteConnection( "Data Source=" + str_filename );
            }
            catch ( Exception e )
            {
                // The error is only printed; the field stays null, so a later OpenConnection
                // throws inside its own try and returns false.
                Console.WriteLine( "LocalDataAccess(): " + e.Message );
            }
        }

        /// <summary>
        /// Opening also runs CreateTables, so every open repeats the schema, index and
        /// ministry-seed checks. Returns false if either step throws or CreateTables fails.
        /// </summary>
        public bool OpenConnection()
        {

            try
            {

                scon_connection.Open();

                return CreateTables();

            }
            catch ( Exception s )
            {
                Console.WriteLine( "OpenConnection(): " + s.Message );
                return false;
            }

        }

        /// <summary>
        /// Closes without disposing, so OpenConnection can open the same connection again later;
        /// returns false only if Close throws.
        /// </summary>
        public bool CloseConnection()
        {

            try
            {

                scon_connection.Close();

                return true;

            }
            catch ( Exception s )
            {
                Console.WriteLine( "CloseConnection(): " + s.Message );
                return false;
            }

        }

        /// <summary>
        /// Wraps one statement and its parameters into the batch form the list overload expects, so
        /// even a single statement runs in its own transaction unless boo_auto_commit is true.
        /// </summary>
        bool ExecuteNonQuery( string str_query, Dictionary<string, object> dic_data = null, bool boo_auto_commit = false )
        {

            var lis_queries = new List<Dictionary<string, object>>();
            lis_queries.Add( new Dictionary<string, object>() { { "query", str_query }, { "data", dic_data } } );

            return ExecuteNonQuery( lis_queries, boo_auto_commit );
        }

        /// <summary>
        /// Runs each entry's query text with its optional data dictionary on one command object, in
        /// list order. With boo_auto_commit false all statements share one transaction: the first
        /// exception skips Commit, the uncommitted transaction is disposed and rolled back, and
        /// false is returned, so either every statement applies or none does. With true, each
        /// statement commits on its own and earlier ones stay applied when a later one fails.
        /// </summary>
        bool ExecuteNonQuery( List<Dictionary<string, object>> lis_queries, bool boo_auto_commit = false )
        {

            try
            {

                using ( SqliteCommand scom_command = new SqliteCommand( scon_connection ) )
                {
                    if ( boo_auto_commit )
                    {

                        foreach ( var dic_query in lis_queries )
                        {

                            scom_command.CommandText = dic_query[ "query" ].ToString();

                            if ( dic_query.ContainsKey( "data" ) && dic_query[ "data" ] != null )
                            {

                                foreach ( var dat_data in ( Dictionary<string, object> )dic_query[ "data" ] )
                                {

                                    // Each data key K becomes the parameter @PAR_K, so query text
                                    // must spell its placeholders that way; a key of ID binds to
                                    // @PAR_ID.
                                    scom_command.Parameters.AddWithValue( "@PAR_" + dat_data.Key, dat_data.Value );

                                }

                            }

                            scom_command.Prepare();
                            scom_command.ExecuteNonQuery();

                        }

                    }
                    else
                    {

                        using ( SqliteTransaction stra_transaction = this.scon_connection.BeginTransaction() )
                        {
                            foreach ( var dic_query in lis_queries )
                            {

                                scom_command.CommandText = dic_query[ "query" ].ToString();

                                if ( dic_query.ContainsKey( "data" ) && dic_query[ "data" ] != null )
                                {

                                    foreach ( var dat_data in ( Dictionary<string, object> )dic_query[ "data" ] )
                                    {

                                        scom_command.Parameters.AddWithValue( "@PAR_" + dat_data.Key, dat_data.Value );

                                    }

                                }

                                scom_command.Prepare();
                                scom_command.ExecuteNonQuery();

                            }

                            stra_transaction.Commit();

                        }
                    }


                }

                return true;

            }
            catch ( Exception e )
            {
                // Any failure, including a data entry that is not a Dictionary<string, object>, is
                // reported as false without rethrowing.
                Console.WriteLine( "ExecuteNonQuery(): " + e.Message );
                return false;
            }

        }

        /// <summary>
        /// Has no try block, so exceptions reach the calling method, which logs them and returns
        /// its empty result. Each row becomes a dictionary keyed by column name or alias, and SQL
        /// NULL arrives as DBNull.Value rather than null.
        /// </summary>
        List<Dictionary<string, object>> ExecuteReader( Dictionary<string, object> dic_command )
        {

            var arr_result = new List<Dictionary<string, object>>();

            using ( SqliteCommand scom_command = new SqliteCommand( scon_connection ) )
            {

                scom_command.CommandText = dic_command[ "query" ].ToString();
                scom_command.CommandType = System.Data.CommandType.Text;

                if ( dic_command.ContainsKey( "data" ) && dic_command[ "data" ] != null )
                {

                    foreach ( var dat_data in ( Dictionary<string, object> )dic_command[ "data" ] )
                    {

                        scom_command.Parameters.AddWithValue( "@PAR_" + dat_data.Key, dat_data.Value );

                    }

                }

                using SqliteDataReader sdr_data = scom_command.ExecuteReader();

                while ( sdr_data != null && sdr_data.Read() )
                {
                    // ToDictionary throws on a repeated column name, so joined queries must alias
                    // or qualify clashing columns, as GetMembers does with Member.ID ID.
                    arr_result.Add( Enumerable.Range( 0, sdr_data.FieldCount ).ToDictionary( sdr_data.GetName, sdr_data.GetValue ) );
                }

            }

            return arr_result;
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows. On any
        /// exception it prints and returns the empty string, so callers converting with
        /// Convert.ToInt32 or Convert.ToBoolean get a FormatException, which their own catch turns
        /// into 0, -1 or false.
        /// </summary>
        object ExecuteScalar( string str_query, Dictionary<string, object> dic_data = null )
        {

            try
            {

                using ( SqliteCommand scom_command = new SqliteCommand( scon_connection ) )
                {

                    scom_command.CommandText = str_query;

                    if ( dic_data != null )
                    {

                        foreach ( var dat_data in dic_data )
                        {

                            scom_command.Parameters.AddWithValue( "@PAR_" + dat_data.Key, dat_data.Value );

                        }

                    }

                    scom_command.Prepare();

                    return scom_command.ExecuteScalar();

                }

            }
            catch ( Exception e )
            {
                Console.WriteLine( "ExecuteScalar(): " + e.Message );
                return "";
            }


        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal in the SQL that
        /// the Save methods splice into Upsert rows; O'Brien becomes O''Brien. A null value becomes
        /// the empty string.
        /// </summary>
        string EscapeString( object obj_value )
        {

            return Convert.ToString( obj_value ).Replace( "'", "''" );

        }

        bool Upsert( string str_table_name, List<Dictionary<string, object>> lis_data )
        {

            try
            {

                var lis_upsert = new List<Dictionary<string, object>>();

                foreach ( var dic_data in lis_data )
                {

                    var lis_columns = new List<string>();
                    var lis_values = new List<string>();

                    foreach ( var dat_data in ( Dictionary<string, object> )dic_data[ "string" ] )
                    {

                        lis_columns.Add( $"`{dat_data.Key}`" );
                        lis_values.Add( "@PAR_" + dat_data.Key );

                    }

                    foreach ( var dat_data in ( Dictionary<string, object> )dic_data[ "non_string" ] )
                    {

                        lis_columns.Add( $"`{dat_data.Key}`" );
                        // Inserted verbatim, so the value must already be valid SQL, with any
                        // literal text quoted through EscapeString.
                        lis_values.Add( $"{dat_data.Value}" );

                    }

                    // INSERT OR REPLACE deletes a row that collides on the primary key or a UNIQUE
                    // column and inserts the new one, so columns not listed revert to their
                    // defaults instead of keeping old values. SaveConfig("a","b") gives INSERT OR
                    // REPLACE INTO `Config` (`ID`,`Value`) VALUES (@PAR_ID,@PAR_Value).
                    lis_upsert.Add( new Dictionary<string, object>() {
                        {"query", $"INSERT OR REPLACE INTO `{str_table_name}` ({string.Join(",", lis_columns)}) VALUES ({string.Join(",",lis_values)})" },
                        {"data", ( Dictionary<string, object> )dic_data[ "string" ] }
                    });

                }

                // False when the batch was rolled back.
                return ExecuteNonQuery( lis_upsert );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "Upsert(): " + e.Message );
                return false;
            }

        }

        /// <summary>
        /// Removes every row of the named table in one transaction; the name is placed into the SQL
        /// inside backticks.
        /// </summary>
        bool Truncate( string str_table_name )
        {

            try
            {

                return ExecuteNonQuery( $"DELETE FROM `{str_table_name}`" );

            }
            catch ( Exception s )
            {
                Console.WriteLine( "Truncate(): " + s.Message );
                return false;
            }

        }

        /// <summary>
        /// With no ministry code, deletes every member and every photo; with a code, only rows
        /// whose MinistryID maps to that Ministry.Code. Members and photos are deleted in two
        /// separate transactions, so a failing photo delete returns false after the member rows are
        /// already gone.
        /// </summary>
        public bool ClearMembers( string str_ministry_code = "" )
        {

            try {

                if ( !ExecuteNonQuery( $"DELETE FROM Member " + ( string.IsNullOrEmpty( str_ministry_code )?"":"WHERE (SELECT Code FROM Ministry WHERE ID=Member.MinistryID)=@PAR_MinistryCode" ), new Dictionary<string, object>() { { "MinistryCode", str_ministry_code } } ) ) return false;
                if ( !ExecuteNonQuery( $"DELETE FROM Photo " + ( string.IsNullOrEmpty( str_ministry_code ) ? "" : "WHERE (SELECT Code FROM Ministry WHERE ID=Photo.MinistryID)=@PAR_MinistryCode" ), new Dictionary<string, object>() { { "MinistryCode", str_ministry_code } } ) ) return false;
                // VACUUM rebuilds the file to release freed pages. SQLite refuses VACUUM inside a
                // transaction, hence auto-commit; its result is ignored, so a failed VACUUM still
                // lets the method return true.
                ExecuteNonQuery( $"VACUUM", new Dictionary<string, object>(), true );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "ClearMembers(): " + e.Message );
                return false;
            }

            return true;

        }

        /// <summary>
        /// Queues table creation, an optional index rebuild, an optional ActivityRegistrant
        /// migration and the ministry seed, then runs them as one transaction. The lookups deciding
        /// the optional parts run first, directly on the open connection. Returns the batch result,
        /// or false if a lookup throws.
        /// </summary>
        bool CreateTables()
        {

            try {

                var lis_queries = new List<Dictionary<string, object>>();

                // CREATE TABLE IF NOT EXISTS leaves an existing table untouched, so a column added
                // to these definitions never reaches an older database file; only the
                // ActivityRegistrant check below changes an existing table.
                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS Activity (ID INTEGER PRIMARY KEY AUTOINCREMENT," +
                        "AreaID INTEGER(11) DEFAULT 0," +
                        "MinistryID INTEGER(11) DEFAULT 0," +
                        "ActivityTypeID INTEGER(11) DEFAULT 0,"+
                        "Name VARCHAR(50),"+
                        "DateStart DATE,"+
                        "DateEnd DATE,"+
                        "Venue VARCHAR(50),"+
                        "Notes TEXT,"+
                        "IsForRegisteredOnly INTEGER(1) DEFAULT 0,"+
                        "IsForKnownDataOnly INTEGER(1) DEFAULT 0,"+
                        "HasMultipleAttendance INTEGER(1) DEFAULT 1,"+
                        "IsDeleted INTEGER(1) DEFAULT 0)"}
                    } );

                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS ActivityAttendance (ActivityAttendanceID INTEGER PRIMARY KEY AUTOINCREMENT,"+
                        "ActivityID INTEGER(11) DEFAULT 0,"+
                        "RFIDNo VARCHAR(20),"+
                        "MemberID VARCHAR(20),"+
                        "DateCreated TIMESTAMP DEFAULT CURRENT_TIMESTAMP,"+
                        "IsSubmitted INTEGER(1) DEFAULT 0)"}
                    } );

                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS ActivityMinistryDetail (ActivityID INTEGER(11) PRIMARY KEY,"+
                        "MinistryID INTEGER(11) DEFAULT 0,"+
                        "ActivityTypeID INTEGER(11) DEFAULT 0,"+
                        "OGDActivityID INTEGER(11) DEFAULT 0)"}
                    } );

                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS ActivityRegistrant (ActivityID INTEGER(11),"+
                        "MemberID VARCHAR(50),"+
                        "RegistrationType VARCHAR(50),"+
                        "RegistrationAmount VARCHAR(10),"+
                        "PRIMARY KEY (ActivityID, MemberID))"}
                    } );

                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS ActivityType (ID INTEGER PRIMARY KEY AUTOINCREMENT,Name VARCHAR(100),MinistryID INTEGER(11) DEFAULT 0,IsDeleted INTEGER(1) DEFAULT 0)"}
                    } );

                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS Area (AreaID INTEGER(11),MinistryID INTEGER(11),Name VARCHAR(50),FullName VARCHAR(255),PRIMARY KEY (AreaID, MinistryID))"}
                    } );

                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS Config (ID VARCHAR(50) PRIMARY KEY,Value VARCHAR(50))"}
                    } );

                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS Ministry (ID INTEGER PRIMARY KEY AUTOINCREMENT,Name VARCHAR(50),Code VARCHAR(10),InfosystemURL VARCHAR(100))"}
                    } );

                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS Member (ID INTEGER PRIMARY KEY AUTOINCREMENT,LastName VARCHAR(50),FirstName VARCHAR(50),MiddleName VARCHAR(50),NickName VARCHAR(50),Birthday VARCHAR(10),Wedding VARCHAR(10),MemberID VARCHAR(50) UNIQUE,RFIDNo VARCHAR(50),Gender VARCHAR(50),ServiceCode VARCHAR(50),AreaID INTEGER(11),MinistryID INTEGER(11) DEFAULT 0)"}
                    } );

                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "CREATE TABLE IF NOT EXISTS Photo (MemberID VARCHAR(50) PRIMARY KEY,MinistryID INTEGER(11) DEFAULT 0,Photo BLOB)"}
                    } );

                // enforce newest index
                var str_newest_index_update_date = "201806261034";
                // On a new database the Config table does not exist yet, since the CREATE
                // statements are only queued; GetConfig catches that error and returns the empty
                // string, which differs from the marker and so triggers the rebuild.
                var str_last_index_update_date = GetConfig( "last_index_update" );
                // Runs only when the stored marker is missing or differs, so after one successful
                // open the index work is skipped.
                if ( !str_last_index_update_date.Equals( str_newest_index_update_date ) )
                {

                    // remove all indexes first
                    var dic_indexes = new Dictionary<string, object>();
                    // Indexes that SQLite creates for PRIMARY KEY and UNIQUE constraints carry the
                    // sqlite_autoindex_ prefix and cannot be dropped, so they are left out. On a
                    // new database this finds none.
                    dic_indexes.Add( "query", "SELECT name FROM sqlite_master WHERE type='index' AND name NOT LIKE 'sqlite_autoindex_%'" );
                    var lis_result = ExecuteReader( dic_indexes );

                    foreach ( var dic_result in lis_result )
                    {
                        // Each found index is dropped by name before the fixed set is created
                        // again, so an existing index of the same name cannot make CREATE INDEX
                        // fail.
                        lis_queries.Add(
                            new Dictionary<string, object>() {
                        { "query", $"DROP INDEX '{dic_result[ "name" ].ToString()}'" }
                        }
                        );
                    }

                    // add indexes
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_ActivityAttendance_MemberID ON ActivityAttendance (MemberID)" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_ActivityAttendance_RFIDNo ON ActivityAttendance (RFIDNo)" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_ActivityRegistrant ON ActivityAttendance (MemberID)" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_Area ON Area (MinistryID,FullName)" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_Member_Name ON Member (FirstName,NickName,LastName)" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_Member_MemberID ON Member (MemberID)" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_Member_RFIDNo ON Member (RFIDNo)" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_Member_Area ON Member (AreaID,MinistryID)" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_Ministry ON Ministry (ID,Code)" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"CREATE INDEX Index_Photo ON Photo (MemberID)" } } );

                    // save last update date, in the same batch, so it stands only if the rebuild does
                    lis_queries.Add( new Dictionary<string, object>() { { "query", "INSERT OR REPLACE INTO Config (ID,Value) VALUES (@PAR_ID,@PAR_Value)" }, { "data", new Dictionary<string, object>() { { "ID", "last_index_update" }, { "Value", str_newest_index_update_date } } } } );

                }

                //update table in case column is not varchar
                var int_count = Convert.ToInt32( ExecuteScalar( "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND tbl_name='ActivityRegistrant' AND sql LIKE '%MemberID INTEGER(11)%'" ).ToString() );
                // A count above zero means the stored ActivityRegistrant still declares MemberID
                // as INTEGER(11); the statements below rebuild it with VARCHAR(50). Afterwards the
                // table named ActivityRegistrant has the VARCHAR definition, so later opens count
                // 0.
                if ( int_count > 0 )
                {
                    // Renaming frees the name, so the CREATE TABLE IF NOT EXISTS that follows
                    // really creates the new table; the one queued earlier found the old table and
                    // did nothing.
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"ALTER TABLE ActivityRegistrant RENAME TO ActivityRegistrant_OLD" } } );
                    lis_queries.Add( new Dictionary<string, object>() { { "query", "CREATE TABLE IF NOT EXISTS ActivityRegistrant (ActivityID INTEGER(11),MemberID VARCHAR(50),RegistrationType VARCHAR(50),RegistrationAmount VARCHAR(10),PRIMARY KEY (ActivityID, MemberID))" } } );
                    // Copies every row across; ActivityRegistrant_OLD is kept, not dropped.
                    lis_queries.Add( new Dictionary<string, object>() { { "query", $"INSERT INTO ActivityRegistrant (ActivityID, MemberID, RegistrationType, RegistrationAmount) SELECT ActivityID, MemberID, RegistrationType, RegistrationAmount FROM ActivityRegistrant_OLD" } } );
                }

                // Writes the five ministry rows with fixed IDs 1 to 5 on every open, overwriting
                // any change made to those rows. The Code subqueries in the Save methods and
                // filters resolve to these IDs.
                lis_queries.Add( new Dictionary<string, object>() {
                    { "query", "INSERT OR REPLACE INTO Ministry VALUES (1,'Partner Fellowship','CFC','https://partners.example/'),(2,'Sisters Circle','HOLD','https://sisters.example/'),(3,'Young Adults Circle','SFC','https://adults.example/'),(4,'Teen Circle','YFC','https://teens.example/'),(5,'Children Circle','KFC','https://children.example/')"}
                    } );

                // If any queued statement fails, the whole batch, table creation and marker write
                // included, is rolled back and OpenConnection returns false.
                return ExecuteNonQuery( lis_queries );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "CreateTables(): " + e.Message );
                return false;
            }

        }

        /// <summary>
        /// Reads one Config value. A missing key makes ExecuteScalar return null, which
        /// Convert.ToString turns into the empty string; a failing query also yields the empty
        /// string, so callers cannot tell the two apart.
        /// </summary>
        public string GetConfig( string str_id )
        {

            try {

                var dic_where = new Dictionary<string, object>();
                dic_where.Add( "ID", str_id );

                return Convert.ToString( ExecuteScalar( "SELECT Value FROM Config WHERE ID=@PAR_ID", dic_where ) );

            }
            catch ( Exception e ) {
                Console.WriteLine( "GetConfig(): " + e.Message );
                return "";
            }

        }

        /// <summary>
        /// Returns every ministry row, the seeded ones included; an error leaves the list empty.
        /// </summary>
        public List<Dictionary<string, object>> GetMinistries()
        {

            Dictionary<string, object> dic_command;

            var lis_ministries = new List<Dictionary<string, object>>();

            try {

                dic_command = new Dictionary<string, object>();
                dic_command.Add( "query", "SELECT * FROM Ministry" );

                lis_ministries = ExecuteReader( dic_command );

            }
            catch ( Exception e ) {
                Console.WriteLine( "GetMinistries(): " + e );
            }

            return lis_ministries;

        }

        /// <summary>
        /// Only null skips the ministry filter; an empty string is bound as a code and matches only
        /// areas of a ministry whose Code is empty. Rows are sorted by FullName.
        /// </summary>
        public List<Dictionary<string, object>> GetAreas( string str_ministry_code = null )
        {

            Dictionary<string, object> dic_command;

            var lis_areas = new List<Dictionary<string, object>>();

            try {

                dic_command = new Dictionary<string, object>();

                if ( str_ministry_code == null ) {
                    dic_command.Add( "query", $"SELECT * FROM Area ORDER BY FullName" );
                }
                else {
                    dic_command.Add( "query", $"SELECT * FROM Area WHERE MinistryID=(SELECT ID FROM Ministry WHERE Code=@PAR_MinistryCode) ORDER BY FullName" );
                    dic_command.Add( "data", new Dictionary<string, object>() { { "MinistryCode", str_ministry_code } } );
                }

                lis_areas = ExecuteReader( dic_command );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "GetAreas(): " + e.Message );
            }

            return lis_areas;

        }

        /// <summary>
        /// Same null rule as GetAreas. There is no IsDeleted filter, so types marked deleted are
        /// returned too.
        /// </summary>
        public List<Dictionary<string, object>> GetActivityTypes( string str_ministry_code = null )
        {

            Dictionary<string, object> dic_command;

            var lis_activity_types = new List<Dictionary<string, object>>();

            try {

                dic_command = new Dictionary<string, object>();

                if ( str_ministry_code == null ) {
                    dic_command.Add( "query", $"SELECT * FROM ActivityType" );
                }
                else {
                    dic_command.Add( "query", $"SELECT * FROM ActivityType WHERE MinistryID=(SELECT ID FROM Ministry WHERE Code=@PAR_MinistryCode)" );
                    dic_command.Add( "data", new Dictionary<string, object>() { { "MinistryCode", str_ministry_code } } );
                }

                lis_activity_types = ExecuteReader( dic_command );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "GetActivityTypes(): " + e.Message );
            }

            return lis_activity_types;

        }

        /// <summary>
        /// The FROM and WHERE part shared by GetMembersCount and GetMembers, whose values come from
        /// MembersFilterData. In SQLite, || with a NULL operand yields NULL. A member with a NULL
        /// FirstName, NickName or LastName therefore never matches on the name test and must match
        /// through FullName, RFIDNo or MemberID.
        /// </summary>
        string MembersFilterQuery( string str_ministry_code, string str_service_code, string str_full_area_name )
        {

            // Optional clauses are appended only for non-empty values, each ending in a space
            // except the area clause, which comes last; GetMembers therefore starts its ORDER BY
            // with a space. Code comes from Ministry and FullName from Area through the LEFT
            // JOINs, so a member whose MinistryID or AreaID has no match fails any ministry or
            // area filter.
            return $"FROM Member " +
                                    $"LEFT JOIN Area ON (Area.AreaID=Member.AreaID AND Area.MinistryID=Member.MinistryID) " +
                                    $"LEFT JOIN Ministry ON Ministry.ID=Member.MinistryID " +
                        $"WHERE ((FirstName || ' ' || NickName || ' ' || LastName) LIKE '%' || @PAR_Search || '%' " +
                                $"OR FullName LIKE '%' || @PAR_Search || '%' " +
                                $"OR RFIDNo=@PAR_Search " +
                                $"OR MemberID=@PAR_Search ) " + 
                                    ( string.IsNullOrEmpty( str_ministry_code )?"":$"AND Code=@PAR_MinistryCode " ) +
                                    ( string.IsNullOrEmpty( str_service_code )?"":$"AND ServiceCode=@PAR_ServiceCode " ) +
                                    ( string.IsNullOrEmpty( str_full_area_name )?"":$"AND FullName LIKE '%' || @PAR_FullAreaName || '%'" ) +
                        $"";

        }

        /// <summary>
        /// Always returns all four keys, even when MembersFilterQuery left their clauses out.
        /// </summary>
        Dictionary<string, object> MembersFilterData( string str_search, string str_ministry_code, string str_service_code, string str_full_area_name )
        {

            // The search is upper-cased and each space turned into %, so "jo cruz" becomes JO%CRUZ
            // and, wrapped as '%JO%CRUZ%', matches any concatenated name with JO followed later by
            // CRUZ, since LIKE ignores ASCII case. The exact RFIDNo and MemberID tests compare the
            // upper-cased text. An empty search becomes '%%' and matches every member whose
            // concatenated name or area FullName is not NULL. A null search throws here.
            return new Dictionary<string, object>() {
                            { "Search", str_search.ToUpper().Replace( ' ','%' ) },
                            { "MinistryCode", str_ministry_code },
                            { "ServiceCode", str_service_code },
                            { "FullAreaName", str_full_area_name }
                        };

        }

        /// <summary>
        /// Counts the rows GetMembers pages through, with the same FROM/WHERE part and parameters;
        /// returns 0 on any error.
        /// </summary>
        public int GetMembersCount( string str_search = "", string str_ministry_code = "", string str_service_code = "", string str_full_area_name = "" )
        {

            var int_count = 0;

            try {

                int_count = Convert.ToInt32(
                    ExecuteScalar(
                        $"SELECT COUNT(*) " + MembersFilterQuery( str_ministry_code, str_service_code, str_full_area_name ),
                        MembersFilterData( str_search, str_ministry_code, str_service_code, str_full_area_name )
                    )
                );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "GetMembersCount(): " + e.Message );
                return 0;
            }

            return int_count;

        }

        /// <summary>
        /// The members GetMembersCount counts, with the same search and filters, ordered by name:
        /// page int_page of int_limit rows, so page 0 is the first int_limit rows.
        /// </summary>
        public List<Dictionary<string, object>> GetMembers( string str_search = "", string str_ministry_code = "", string str_service_code = "", string str_full_area_name = "", int int_limit = 25, int int_page = 0 )
        {

            var lis_members = new List<Dictionary<string, object>>();

            try {

                var dic_data = MembersFilterData( str_search, str_ministry_code, str_service_code, str_full_area_name );
                dic_data.Add( "Limit", int_limit );
                // Page 2 with a limit of 25 gives OFFSET 50, so rows 51 to 75 in name order come
                // back.
                dic_data.Add( "Offset", int_page * int_limit );

                var dic_command = new Dictionary<string, object>();
                // Member.ID and Area.Name are qualified because Ministry also has ID and Name
                // columns; the aliases become the dictionary keys ID and AreaName.
                dic_command.Add( "query", $"SELECT Member.ID ID, LastName, FirstName, MiddleName, MemberID, RFIDNo, Birthday, Wedding, ServiceCode, Area.Name AreaName " +
                        MembersFilterQuery( str_ministry_code, str_service_code, str_full_area_name ) +
                        $" ORDER BY LastName, FirstName, MemberID LIMIT @PAR_Limit OFFSET @PAR_Offset"
                );
                dic_command.Add( "data", dic_data );

                lis_members = ExecuteReader( dic_command );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "GetMembers(): " + e.Message );
            }

            return lis_members;

        }

        /// <summary>
        /// Loads one activity with its type, area and ministry names. Every value goes through
        /// ToString, so NULL columns come back as empty strings and numbers as text. An unknown ID
        /// returns an empty dictionary.
        /// </summary>
        public Dictionary<string, object> GetActivity( int int_activity_id )
        {

            Dictionary<string, object> dic_command;

            var dic_activity = new Dictionary<string, object>();

            try {

                dic_command = new Dictionary<string, object>();
                // The quoted text '5' still matches ID 5 because SQLite applies the column's
                // integer affinity to the literal before comparing.
                dic_command.Add( "query", $"SELECT Activity.ID ID, " +
                               $"Activity.Name Name," +
                               $"Venue," +
                               $"DateStart," +
                               $"DateEnd," +
                               $"Notes," +
                               $"Activity.MinistryID MinistryID," +
                               $"Activity.AreaID AreaID," +
                               $"Area.Name AreaName," +
                               $"Ministry.Name MinistryName," +
                               $"Ministry.Code MinistryCode," +
                               $"IsForRegisteredOnly," +
                               $"IsForKnownDataOnly," +
                               $"HasMultipleAttendance," +
                               $"Activity.IsDeleted," +
                               $"ActivityType.Name ActivityType," +
                               $"Activity.ActivityTypeID ActivityTypeID " +
                               $"FROM Activity " +
        $"LEFT JOIN ActivityType ON ActivityType.ID=Activity.ActivityTypeID " +
        $"LEFT JOIN Area ON (Area.AreaID=Activity.AreaID AND Area.MinistryID=Activity.MinistryID) " +
        $"LEFT JOIN Ministry ON Ministry.ID=Activity.MinistryID " +
                        $"WHERE Activity.ID='{int_activity_id}' LIMIT 1"
                );

                foreach ( var dic_data in ExecuteReader( dic_command ).Take( 1 ) )
                {

                    foreach ( var dat_data in dic_data )
                    {
                        dic_activity.Add( dat_data.Key, dat_data.Value.ToString() );
                    }

                }

            }
            catch ( Exception e )
            {
                Console.WriteLine( "GetActivity(): " + e.Message );
            }

            return dic_activity;

        }

        /// <summary>
        /// Lists activities whose IsDeleted equals the argument, so 0 gives live ones and 1 those
        /// RemoveActivity marked, with the latest DateStart first as stored.
        /// </summary>
        public List<Dictionary<string, object>> GetActivities( int int_is_deleted = 0 )
        {

            Dictionary<string, object> dic_command;

            var lis_activities = new List<Dictionary<string, object>>();

            try {

                dic_command = new Dictionary<string, object>();
                dic_command.Add( "query", $"SELECT * FROM Activity WHERE IsDeleted={int_is_deleted} ORDER BY DateStart DESC" );

                lis_activities = ExecuteReader( dic_command );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "GetActivities(): " + e.Message );
            }

            return lis_activities;

        }

        /// <summary>
        /// Counts distinct member IDs among an activity's attendance rows, optionally limited to
        /// one ministry by Code; returns 0 on failure.
        /// </summary>
        public int GetAttendeesCount( int int_activity_id, string str_ministry_code = null, bool boo_is_unique = true )
        {

            Dictionary<string, object> dic_command;

            try {

                dic_command = new Dictionary<string, object>();
                // The first SELECT takes rows recorded by member ID and keeps that ID as typed,
                // matched member or not; the second takes rows recorded by card and gets the
                // member ID through Member.RFIDNo. COUNT(DISTINCT) then counts each member once,
                // so someone recorded by ID and by card counts once. A card with no matching
                // member yields NULL, which COUNT skips. With a ministry code, rows without a
                // matched member have NULL Code and drop out.
                dic_command.Add( "query", $"SELECT COUNT(DISTINCT(MemberID)) count FROM " +
                    $"(" +
        $"SELECT ActivityAttendance.MemberID, Member.RFIDNo " +
        $"FROM ActivityAttendance " +
        $"LEFT JOIN Member ON Member.MemberID=ActivityAttendance.MemberID " +
        $"LEFT JOIN Ministry ON Ministry.ID=Member.MinistryID " +
        $"WHERE ActivityAttendance.MemberID<>'' AND ActivityAttendance.ActivityID={int_activity_id} " +
        ( string.IsNullOrEmpty( str_ministry_code ) ? "" : $"AND Code=@PAR_Code " ) +
        $"UNION " +
        $"SELECT Member.MemberID, ActivityAttendance.RFIDNo " +
        $"FROM ActivityAttendance " +
        $"LEFT JOIN Member ON Member.RFIDNo=ActivityAttendance.RFIDNo " +
        $"LEFT JOIN Ministry ON Ministry.ID=Member.MinistryID " +
        $"WHERE ActivityAttendance.RFIDNo<>'' AND ActivityAttendance.ActivityID={int_activity_id} " +
        ( string.IsNullOrEmpty( str_ministry_code ) ? "" : $"AND Code=@PAR_Code " ) +
        $")"
                );

                return Convert.ToInt32( ExecuteScalar( dic_command[ "query" ].ToString(), new Dictionary<string, object>() { { "Code", str_ministry_code } } ) );

            }
            catch ( Exception e ) {
                Console.WriteLine( "GetAttendeesCount(): " + e.Message );
                return 0;
            }

        }

        /// <summary>
        /// Joins registrants to members by member ID; a registrant with no member row still
        /// appears, with NULL name, area and ministry fields, and sorts first since NULL sorts
        /// lowest in SQLite.
        /// </summary>
        public List<Dictionary<string, object>> GetActivityRegistrants( int int_activity_id )
        {

            List<Dictionary<string, object>> lis_registrants = new List<Dictionary<string, object>>();

            try {

                Dictionary<string, object> dic_command = new Dictionary<string, object>();
                dic_command.Add( "query", $"SELECT RegistrationType, RegistrationAmount, ActivityRegistrant.MemberID MemberID, LastName, FirstName, MiddleName, NickName, Area.Name AreaName, Code MinistryCode FROM ActivityRegistrant " +
                                          $"LEFT JOIN Member ON Member.MemberID=ActivityRegistrant.MemberID " +
                                          $"LEFT JOIN Area ON (Area.AreaID=Member.AreaID AND Area.MinistryID=Member.MinistryID) " +
                                          $"LEFT JOIN Ministry ON Ministry.ID=Member.MinistryID " +
                                          $"WHERE ActivityID={int_activity_id} ORDER BY LastName,FirstName"
                );
                lis_registrants = ExecuteReader( dic_command );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "GetActivityRegistrants(): " + e.Message );
            }

            return lis_registrants;

        }

        /// <summary>
        /// Lists one activity's attendance rows with member details, optionally narrowed by a
        /// search.
        /// </summary>
        public List<Dictionary<string, object>> GetAttendance( int int_activity_id, string str_search = "", bool boo_is_unique = false )
        {

            var lis_attendance = new List<Dictionary<string, object>>();

            try {

                var dic_command = new Dictionary<string, object>();
                // Each branch resolves member details through the column that was recorded: rows
                // with only a member ID join Member by MemberID and take RFIDNo from the member;
                // rows with only a card number join by RFIDNo and take MemberID from the member.
                // Rows with both columns filled, or neither, fit neither WHERE and are left out.
                // DateCreated, stored by CURRENT_TIMESTAMP in UTC, is shown in local time.
                dic_command.Add( "query", $"SELECT ActivityAttendanceID, RFIDNo, MemberID, LastName, FirstName, MiddleName, NickName, AreaName, AreaFullName, MinistryCode, ServiceCode, DATETIME(DateCreated,'localtime') DateCreated, IsSubmitted FROM " +
                                    $"(" +
                    $"SELECT ActivityAttendanceID, ActivityID, Member.RFIDNo RFIDNo, ActivityAttendance.MemberID MemberID, LastName, FirstName, MiddleName, NickName, Area.Name AreaName, Area.FullName AreaFullName, Code MinistryCode, ServiceCode, DateCreated, IsSubmitted FROM ActivityAttendance " +
                    $"LEFT JOIN Member ON Member.MemberID=ActivityAttendance.MemberID " +
                    $"LEFT JOIN Area ON (Area.AreaID=Member.AreaID AND Area.MinistryID=Member.MinistryID) " +
                    $"LEFT JOIN Ministry ON Ministry.ID=Member.MinistryID " +
                    $"WHERE IFNULL(ActivityAttendance.MemberID,'')<>'' AND IFNULL(ActivityAttendance.RFIDNo,'')=''" +
                    $"UNION " +
                    $"SELECT ActivityAttendanceID, ActivityID, ActivityAttendance.RFIDNo RFIDNo, Member.MemberID MemberID, LastName, FirstName, MiddleName, NickName, Area.Name AreaName, Area.FullName AreaFullName, Code MinistryCode, ServiceCode, DateCreated, IsSubmitted FROM ActivityAttendance " +
                    $"LEFT JOIN Member ON Member.RFIDNo=ActivityAttendance.RFIDNo " +
                    $"LEFT JOIN Area ON (Area.AreaID=Member.AreaID AND Area.MinistryID=Member.MinistryID) " +
                    $"LEFT JOIN Ministry ON Ministry.ID=Member.MinistryID " +
                    $"WHERE IFNULL(ActivityAttendance.MemberID,'')='' AND IFNULL(ActivityAttendance.RFIDNo,'')<>''" +
                                    $") " +
                                    $"WHERE ActivityID={int_activity_id} " +
                                    ( str_search.Equals( "" ) ? "" : $"AND (FirstName LIKE '%' || @PAR_Search || '%' OR NickName LIKE '%' || @PAR_Search || '%' OR LastName LIKE '%' || @PAR_Search || '%' OR RFIDNo=@PAR_Search OR MemberID=@PAR_Search )" )
                );
                // The search text is bound unchanged: each name column matches by substring
                // ignoring ASCII case, while RFIDNo and MemberID must equal it exactly. Spaces are
                // not turned into % as in GetMembers, so a first and last name typed together
                // match no single name column.
                dic_command.Add( "data", new Dictionary<string, object>() { { "Search", str_search } } );

                lis_attendance = ExecuteReader( dic_command );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "GetAttendance(): " + e.Message );
            }

            return lis_attendance;

        }

        /// <summary>
        /// Returns the distinct registration types already used, under the key Name, whose text
        /// starts with the search; an empty search lists them all.
        /// </summary>
        public List<Dictionary<string, object>> GetRegistrationTypes( string str_search = "" )
        {

            Dictionary<string, object> dic_command;

            var lis_types = new List<Dictionary<string, object>>();

            try {

                dic_command = new Dictionary<string, object>();
                // Name in the WHERE clause is the RegistrationType alias, which SQLite resolves
                // there; LIKE makes the prefix match ignore ASCII case.
                dic_command.Add( "query", $"SELECT DISTINCT(RegistrationType) Name FROM ActivityRegistrant WHERE Name LIKE @PAR_Search || '%' ORDER BY Name" );
                dic_command.Add( "data", new Dictionary<string, object>() { { "Search", str_search } } );

                lis_types = ExecuteReader( dic_command );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "GetRegistrationTypes(): " + e.Message );
            }

            return lis_types;

        }

        /// <summary>
        /// Stores one Config key through Upsert, replacing any earlier value of the same ID.
        /// </summary>
        public bool SaveConfig( string str_id, string str_value )
        {

            try {

                var lis_query = new List<Dictionary<string, object>>();

                // False when the write failed, for example before the Config table exists.
                lis_query.Add( new Dictionary<string, object>() { { "string", new Dictionary<string, object>() { { "ID", str_id }, { "Value", str_value } } }, { "non_string", new Dictionary<string, object>() } } );

                return this.Upsert( "Config", lis_query );

            }
            catch ( Exception e ) {
                Console.WriteLine( "SaveConfig(): " + e.Message );
                return false;
            }

        }

        /// <summary>
        /// Turns each incoming member dictionary into an Upsert row and writes them all in one
        /// transaction; any exception, such as a short date string, fails the whole batch.
        /// </summary>
        public bool SaveMember( List<Dictionary<string, object>> lis_members )
        {

            try
            {

                var lis_data = new List<Dictionary<string, object>>();

                foreach ( var member in lis_members )
                {

                    var dic_string = new Dictionary<string, object>();
                    var dic_nonstring = new Dictionary<string, object>();

                    string str_ministry_code = "";

                    foreach ( KeyValuePair<string, object> dat_data in member )
                    {
                        if ( dat_data.Key.Equals( "MemberID" ) ) {
                            dic_string.Add( dat_data.Key, dat_data.Value );
                            // MemberID is bound as a parameter and also drives the ID column: the
                            // subquery yields the existing row's ID, so a replace keeps it, or
                            // NULL for a new MemberID, which lets SQLite assign the next ID. For
                            // MemberID A the row gets (SELECT ID FROM Member WHERE MemberID='A').
                            dic_nonstring.Add( "ID", $"(SELECT ID FROM Member WHERE MemberID='{EscapeString( dat_data.Value )}')" );
                        }
                        else if ( dat_data.Key.Equals( "MinistryCode" ) ) {
                            dic_nonstring.Add( "MinistryID", $"(SELECT ID FROM Ministry WHERE Code='{EscapeString( dat_data.Value )}')" );
                            // Remembered for the AreaFullName case, which only sees it when
                            // MinistryCode comes earlier in the member's enumeration order;
                            // otherwise the area lookup uses an empty code.
                            str_ministry_code = dat_data.Value.ToString();
                        }
                        else if ( dat_data.Key.Equals( "AreaFullName" ) ) {
                            // The value is compared with Area.AreaID within the member's ministry,
                            // and the subquery returns that AreaID, or NULL when no area matches.
                            dic_nonstring.Add( "AreaID", $"(SELECT AreaID FROM Area WHERE MinistryID=(SELECT ID FROM Ministry WHERE Code='{EscapeString( str_ministry_code )}') AND AreaID='{EscapeString( dat_data.Value )}')" );
                        }
                        else if ( dat_data.Key.Equals( "Birthday" ) )
                        {
                            if ( !dat_data.Value.Equals( "" ) )
                            {
                                // Keeps everything after the first four characters and puts 2000
                                // in front, so YYYY-MM-DD text keeps its -MM-DD part with 2000 as
                                // the year. Values shorter than four characters throw and fail the
                                // batch; an empty value leaves the column out, so the replaced row
                                // stores NULL.
                                dic_string.Add( dat_data.Key, "2000" + dat_data.Value.ToString().Substring( 4 ) );
                            }
                        }
                        else if ( dat_data.Key.Equals( "Wedding" ) )
                        {
                            if ( !dat_data.Value.Equals( "" ) )
                            {
                                // Same year replacement as Birthday.
                                dic_string.Add( dat_data.Key, "2000" + dat_data.Value.ToString().Substring( 4 ) );
                            }
                        }
                        else {
                            // Any other key is written to the column of the same name, so keys
                            // must match Member columns or the insert fails.
                            dic_string.Add( dat_data.Key, dat_data.Value );
                        }
                    }

                    lis_data.Add( new Dictionary<string, object>() { { "string", dic_string }, { "non_string", dic_nonstring } } );

                }

                return Upsert( "Member", lis_data );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "SaveMember(): " + e.Message );
                return false;
            }

        }

        public bool SaveArea( List<Dictionary<string, object>> lis_areas )
        {

            try
            {

                var lis_data = new List<Dictionary<string, object>>();

                foreach ( var area in lis_areas ) {

                    // Binds AreaID, Name and FullName and looks MinistryID up from MinistryCode;
                    // with the (AreaID, MinistryID) primary key, saving the same pair again
                    // replaces that area. A missing key fails the whole batch.
                    lis_data.Add( new Dictionary<string, object>() { { "string", new Dictionary<string, object>() { {"AreaID",area["AreaID"]}, {"Name", area[ "Name" ]}, { "FullName", area[ "FullName" ] } } }, { "non_string", new Dictionary<string, object>() { {"MinistryID",$"(SELECT ID FROM Ministry WHERE Code='{EscapeString( area["MinistryCode"] )}')"}, } } } );

                }

                return Upsert( "Area", lis_data );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "SaveArea(): " + e.Message );
                return false;
            }

        }

        public bool SaveActivityType( List<Dictionary<string, object>> lis_activity_types )
        {

            try
            {

                var lis_data = new List<Dictionary<string, object>>();

                foreach ( var activity_type in lis_activity_types )
                {

                    // ID resolves to the existing type with the same Name in the same ministry, so
                    // saving again keeps its ID, or NULL for a new pair, which gets a fresh ID.
                    // IsDeleted is reset to 0 on each save.
                    lis_data.Add( new Dictionary<string, object>() {
                        { "string", new Dictionary<string, object>()
                        {
                            { "Name", activity_type["Name"] },
                            { "IsDeleted", "0" }
                        }
                        },
                        { "non_string",
                        new Dictionary<string, object>() {
                            {"ID",$"(SELECT ActivityType.ID FROM ActivityType LEFT JOIN Ministry ON Ministry.ID=ActivityType.MinistryID WHERE ActivityType.Name='{EscapeString( activity_type["Name"] )}' AND Code='{EscapeString( activity_type["MinistryCode"] )}')"},
                            {"MinistryID",$"(SELECT ID FROM Ministry WHERE Code='{EscapeString( activity_type["MinistryCode"] )}')"},
                        } } } );

                }

                return Upsert( "ActivityType", lis_data );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "SaveActivityType(): " + e.Message );
                return false;
            }

        }

        /// <summary>
        /// Inserts a new activity when int_activity_id is 0, otherwise replaces the row with that
        /// ID; returns the activity's ID, or -1 on failure.
        /// </summary>
        public int SaveActivity( int int_activity_id, Dictionary<string, object> dic_activity_data )
        {

            try {

                var dic_text = new Dictionary<string, object>();
                var dic_nontext = new Dictionary<string, object>();

                if ( int_activity_id == 0 )
                {
                    // The literal NULL lets SQLite pick the next AUTOINCREMENT ID.
                    dic_nontext.Add( "ID", "NULL" );
                }
                else {
                    // Bound as text and turned into an integer by the INTEGER PRIMARY KEY; the row
                    // with that ID is replaced in full, so columns missing from dic_activity_data
                    // fall back to their defaults.
                    dic_text.Add( "ID", int_activity_id.ToString() );
                }

                foreach ( KeyValuePair<string, object> dat_data in dic_activity_data )
                {
                    // Keys must be Activity column names; an ID key here collides with the one
                    // added above, so Add throws and -1 is returned.
                    dic_text.Add( dat_data.Key, dat_data.Value );
                }

                var lis_data = new List<Dictionary<string, object>>();

                lis_data.Add( new Dictionary<string, object>() { { "string", dic_text }, { "non_string", dic_nontext } } );

                if ( !Upsert( "Activity", lis_data ) ) return -1;

                // LAST_INSERT_ROWID is tracked per connection and is also set by INSERT OR
                // REPLACE, so this returns the new or replaced activity ID.
                return Convert.ToInt32( ExecuteScalar( "SELECT LAST_INSERT_ROWID()" ) );

            }
            catch ( Exception e )
            {
                Console.WriteLine( "SaveActivity(): " + e.Message );
                return -1;
            }

        }

        /// <summary>
        /// Records one scan for an activity and returns the new ActivityAttendanceID, or -1 for an
        /// empty value or any failure.
        /// </summary>
        public int SaveAttendance( int int_activity_id, string str_id = "" )
        {

            try {

                if ( !str_id.Equals( "" ) )
                {

                    string str_search_type = "";

                    var rgx_regex = new System.Text.RegularExpressions.Regex( STR_REGEX_MEMBERID );

                    // A value matching STR_REGEX_MEMBERID goes into MemberID and anything else
                    // into RFIDNo; GetAttendance later resolves the member through that same
                    // column.
                    if ( rgx_regex.IsMatch( str_id ) ) {
                        str_search_type = "MemberID";
                    }
                    else {
                        str_search_type = "RFIDNo";
                    }

                    var lis_attendance = new List<Dictionary<string, object>>();

                    // No ActivityAttendanceID is given, so every call inserts a new row; scanning
                    // the same person twice yields two rows, which GetAttendeesCount still counts
                    // once.
                    lis_attendance.Add( new Dictionary<string, object>() { { "string", new Dictionary<string, object>() { { "ActivityID", int_activity_id.ToString() }, { str_search_type, str_id } } }, { "non_string", new Dictionary<string, object>() } } );

                    if ( !Upsert( "ActivityAttendance", lis_attendance ) ) return -1;

                    // LAST_INSERT_ROWID is per connection, so this reads the row just inserted as
                    // long as nothing else wrote on this connection in between.
                    return Convert.ToInt32( ExecuteScalar( "SELECT LAST_INSERT_ROWID()" ) );

                }
                else
                {
                    return -1;
                }

            }
            catch ( Exception e ) {
                Console.WriteLine( "SaveAttendance(): " + e.Message );
                return -1;
            }

        }

        public bool SaveActivityRegistrant( List<Dictionary<string, object>> lis_registrants )
        {

            try {

                var lis_data = new List<Dictionary<string, object>>();

                foreach ( var dic_registrant in lis_registrants ) {

                    // With the (ActivityID, MemberID) primary key, saving a pair again replaces
                    // its type and amount. A registrant dictionary missing any of the four keys
                    // fails the whole batch.
                    lis_data.Add( new Dictionary<string, object>() { { "string", new Dictionary<string, object>() { {"ActivityID",dic_registrant["ActivityID"]}, { "MemberID", dic_registrant[ "MemberID" ] }, { "RegistrationType", dic_registrant["RegistrationType"] }, { "RegistrationAmount", dic_registrant["RegistrationAmount"] } } }, { "non_string", new Dictionary<string, object>() } } );

                }

                if ( !this.Upsert( "ActivityRegistrant", lis_data ) ) return false;

            }
            catch ( Exception e )
            {
                Console.WriteLine( "SaveActivityRegistrant(): " + e.Message );
                return false;
            }

            return true;

        }

        public bool SavePhoto( List<Dictionary<string, object>> lis_photos )
        {

            try {

                var lis_data = new List<Dictionary<string, object>>();

                foreach ( var dic_photo in lis_photos ) {

                    // MemberID is converted to text while the Photo value is bound as given, so a
                    // byte[] is stored as a BLOB. MemberID is the primary key, so a second photo
                    // for a member replaces the first.
                    lis_data.Add( new Dictionary<string, object>() { { "string", new Dictionary<string, object>() { { "MemberID", dic_photo[ "MemberID" ].ToString() }, { "Photo", dic_photo[ "Photo" ] } } }, { "non_string", new Dictionary<string, object>() { { "MinistryID", $"(SELECT ID FROM Ministry WHERE Code='{EscapeString( dic_photo["MinistryCode"].ToString() )}')" } } } } );

                }

                if ( !this.Upsert( "Photo", lis_data ) ) return false;

            }
            catch ( Exception e )
            {
                Console.WriteLine( "SaveActivityRegistrant(): " + e.Message );
                return false;
            }

            return true;

        }

        /// <summary>
        /// Marks the activity deleted instead of removing it; its attendance and registrant rows
        /// stay, and GetActivities(1) still lists it. Matching no row still returns true.
        /// </summary>
        public bool RemoveActivity( int int_activity_id )
        {

            try {

                if ( !ExecuteNonQuery( $"UPDATE Activity SET IsDeleted=1 WHERE ID={int_activity_id}", new Dictionary<string, object>() ) ) return false;

            }
            catch ( Exception e )
            {
                Console.WriteLine( "RemoveActivity(): " + e.Message );
                return false;
            }

            return true;

        }

        /// <summary>
        /// Deletes one registration; returns true even when no row matched.
        /// </summary>
        public bool RemoveActivityRegistrant( int int_activity_id, string str_member_id )
        {

            try {

                if ( !ExecuteNonQuery( $"DELETE FROM ActivityRegistrant WHERE ActivityID={int_activity_id} AND MemberID=@PAR_MemberID", new Dictionary<string, object>() { { "MemberID", str_member_id } } ) ) return false;

            }
            catch ( Exception e )
            {
                Console.WriteLine( "RemoveActivityRegistrant(): " + e.Message );
                return false;
            }

            return true;

        }

        /// <summary>
        /// Takes the ActivityAttendanceID that SaveAttendance returns and GetAttendance lists, and
        /// deletes just that scan.
        /// </summary>
        public bool RemoveAttendance( int int_attendance_id )
        {

            try {

                return ExecuteNonQuery( $"DELETE FROM ActivityAttendance WHERE ActivityAttendanceID={int_attendance_id}", new Dictionary<string, object>() );

            }
            catch ( Exception e ) {
                Console.WriteLine( "RemoveAttendance(): " + e );
                return false;
            }

        }

        /// <summary>
        /// True when at least one registrant row exists for the pair; a failing query also reads as
        /// false.
        /// </summary>
        public bool IsRegistered( int int_activity_id, string str_member_id )
        {

            try {

                int int_registrant_count = Convert.ToInt32( ExecuteScalar( $"SELECT COUNT(*) FROM ActivityRegistrant WHERE ActivityID={int_activity_id} AND MemberID=@PAR_MemberID", new Dictionary<string, object>() { { "MemberID", str_member_id } } ) );


                if ( int_registrant_count == 0 ) {
                    return false;
                }
                else {
                    return true;
                }

            }
            catch ( Exception e ) {
                Console.WriteLine( "IsRegistered(): " + e );
                return false;
            }

        }

        public bool HasAttended( int int_activity_id, string str_member_id )
        {

            try {

                // The value is tested against both MemberID and RFIDNo, so either a member ID or a
                // card number can be passed; a scan stored as a card number is not found by
                // passing the member ID.
                int int_attendance_count = Convert.ToInt32( ExecuteScalar( $"SELECT COUNT(*) FROM ActivityAttendance WHERE ActivityID={int_activity_id} AND (MemberID=@PAR_MemberID OR RFIDNo=@PAR_MemberID)", new Dictionary<string, object>() { { "MemberID", str_member_id } } ) );


                if ( int_attendance_count == 0 ) {
                    return false;
                }
                else {
                    return true;
                }

            }
            catch ( Exception e ) {
                Console.WriteLine( "HasAttended(): " + e );
                return false;
            }

        }

        public byte[] GetPhoto( string str_member_id )
        {

            byte[] blob_photo = null;

            try {

                // as byte[] turns null, DBNull for a NULL Photo and the empty string ExecuteScalar
                // gives on failure into null, so null stands for any of these cases.
                blob_photo = ExecuteScalar( "SELECT Photo FROM Photo WHERE MemberID=@PAR_MemberID", new Dictionary<string, object>() { { "MemberID", str_member_id } } ) as byte[];

            }
            catch ( Exception e ) {
                Console.WriteLine( "GetPhoto(): " + e.Message );
            }

            return blob_photo;

        }

        public bool DoesMemberIDExists( string str_member_id )
        {

            var boo_result = false;

            try {

                // MemberID is UNIQUE, so the count is 0 or 1 and the comparison yields 0 or 1,
                // which Convert.ToBoolean maps to false or true; if the query fails, the empty
                // string makes Convert.ToBoolean throw and false is returned.
                boo_result = Convert.ToBoolean( ExecuteScalar( "SELECT (COUNT(*) = 1) FROM Member WHERE MemberID=@PAR_MemberID", new Dictionary<string, object>() { { "MemberID", str_member_id } } ) );

            }
            catch ( Exception e ) {
                Console.WriteLine( "DoesMemberIDExists(): " + e.Message );
            }

            return boo_result;

        }

    }
}
