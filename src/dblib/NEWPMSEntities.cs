/*
 * Maps the PostgreSQL NEWPMS database through Entity Framework Core: one context exposes four
 * tables, each as a plain entity class of string, date and number properties. The context reads
 * its connection string from the application configuration whenever an instance is configured. It
 * declares every primary key in OnModelCreating, two of them composite, because none of the entity
 * classes marks its own key. Callers create a short-lived context per query and dispose it
 * afterwards, as mainfunc does.
 */
using System;
using System.Configuration;

using Microsoft.EntityFrameworkCore;

namespace dblib
{
    /// <summary>
    /// NEWPMS 資料庫(PostgreSQL)，連線字串 NEWPMSEntities
    /// </summary>
    public class NEWPMSEntities : DbContext
    {
        public DbSet<SYS_userdat> SYS_userdat { get; set; }
        public DbSet<LineNotify> LineNotify { get; set; }
        public DbSet<LINE_clientdoc> LINE_clientdoc { get; set; }
        public DbSet<SYS_usermenu> SYS_usermenu { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The string is looked up by name in the application's configuration each time a
            // context is configured; Npgsql is the provider, so it must be a PostgreSQL connection
            // string.
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["NEWPMSEntities"].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SYS_userdat>().HasKey(a => a.USER_ID);
            // Composite key: one CREATE_ID may register several services, but only one row can
            // exist per Client_ID and CREATE_ID pair.
            modelBuilder.Entity<LineNotify>().HasKey(a => new { a.Client_ID, a.CREATE_ID });
            modelBuilder.Entity<LINE_clientdoc>().HasKey(a => a.Client_ID);
            // Composite key: each user and menu pair can appear only once, so a count over both
            // columns yields 0 or 1.
            modelBuilder.Entity<SYS_usermenu>().HasKey(a => new { a.USER_ID, a.MENU_ID });
        }
    }

    /// <summary>
    /// 使用者資料，Client_ID 為可使用的通報(以逗號分隔)
    /// </summary>
    public class SYS_userdat
    {
        public String MsgId { get; set; }
        public String USER_ID { get; set; }
        public String USER_PASSWD { get; set; }
        public String USER_NAME { get; set; }
        public String USER_DEPT { get; set; }
        public String USER_MEMO { get; set; }
        public Int16 USER_PREM { get; set; }
        public String CREATE_ID { get; set; }
        public DateTime CREATE_DT { get; set; }
        public String NO_STORE { get; set; }
        public String CANCEL { get; set; }
        public String TEL1 { get; set; }
        public String TEL2 { get; set; }
        public String EMAIL { get; set; }
        public String IMG { get; set; }
        /// <summary>
        /// Comma-separated service ids, e.g. "TC2,TC3"; this is plain text, not a foreign-key
        /// relation to LINE_clientdoc.
        /// </summary>
        public String Client_ID { get; set; }
    }

    /// <summary>
    /// 使用者已註冊的 LINE Notify 通報
    /// </summary>
    public class LineNotify
    {
        public String access_token { get; set; }
        public String authorize_code { get; set; }
        public String Client_ID { get; set; }
        public String CREATE_ID { get; set; }
        public DateTime CREATE_DT { get; set; }
    }

    /// <summary>
    /// LINE Notify 通報服務
    /// </summary>
    public class LINE_clientdoc
    {
        public String Client_ID { get; set; }
        public String Client_Name { get; set; }
    }

    /// <summary>
    /// 使用者選單權限
    /// </summary>
    public class SYS_usermenu
    {
        public String USER_ID { get; set; }
        public String MENU_ID { get; set; }
    }
}
