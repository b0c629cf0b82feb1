/*
 * Reads an IIS host configuration file on a background thread and builds an in-memory model of its
 * sites, applications, virtual directories, location sections and application pools, which
 * SaveToFile can then write out as delimited text. main_handler runs fixed stages: the host file
 * fills Sites, the flattened site nodes yield applications and virtual directories, each
 * web.config in their folders is read (not offline), their folders are listed, and the host file
 * is reloaded for pools. Unless offline, live ServerManager data is merged into sites and pools.
 * Each stage appends a StateResultObject to SRO under _lock_sro as a running log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Microsoft.Web.Administration;
using System.IO;
using System.Management;
using System.Threading;

namespace MeldaVia
{
    /// <summary>
    /// Holds the parsed model in public lists and strings that the worker thread fills; callers
    /// start it with Run, poll IsRunning until it ends, then read Sites, Pools, Folders and the
    /// default texts or call SaveToFile.
    /// </summary>
    public class IisConfigParse
    {

        /// <summary>
        /// Worker thread created by Run; it stays null until then, which IsRunning reports as not
        /// running.
        /// </summary>
        private        Thread                          thread_main     = null;
        /// <summary>
        /// Filled by parse_config_host, which clears it first; later stages attach applications,
        /// virtual directories and web.config data to these same site objects rather than building
        /// new ones.
        /// </summary>
        public         List<IIsConfigSite>             Sites           = new List<IIsConfigSite>();
        /// <summary>
        /// Filled by parse_pools, which clears it at its start; a pool's Status is set only from
        /// live server data, so it is never set in offline mode.
        /// </summary>
        public         List<IIsConfigPool>             Pools           = new List<IIsConfigPool>();
        /// <summary>
        /// Shared result log: every stage, and inner steps such as each web.config found or each
        /// failed live query, append here under _lock_sro, so readers on other threads should take
        /// the same lock.
        /// </summary>
        public         List<StateResultObject>         SRO             = new List<StateResultObject>();

        /// <summary>
        /// Host configuration file read twice per run, once by parse_config_host and again by
        /// parse_pools; set only by the constructor.
        /// </summary>
        public         String                          PathToApplicationHostConfig = "";
        /// <summary>
        /// Raw OuterXml of the applicationPoolDefaults element, empty until found; SaveToFile
        /// writes it verbatim. If a later run finds no such element the earlier text stays.
        /// </summary>
        public         String                          DefaultAppPoolsText         = String.Empty;
        /// <summary>
        /// Raw OuterXml of sites/siteDefaults, filled by parse_config_host in the same way.
        /// </summary>
        public         String                          DefaultSitesText            = String.Empty;
        /// <summary>
        /// Raw OuterXml of sites/applicationDefaults, filled by parse_config_host.
        /// </summary>
        public         String                          DefaultApplicationsText     = String.Empty;
        /// <summary>
        /// Raw OuterXml of sites/virtualDirectoryDefaults, filled by parse_config_host.
        /// </summary>
        public         String                          DefaultVirtDirText          = String.Empty;
        /// <summary>
        /// Holds the whole system.webServer section directly under configuration, not a defaults
        /// element like the fields above.
        /// </summary>
        public         String                          DefaultSystemWebServerText  = String.Empty;

        /// <summary>
        /// Reset to zero at the start of each run under _lock_progress and increased once per site
        /// in parse_config_web_site, so it stays zero in offline mode, where that stage does not
        /// run.
        /// </summary>
        public         long                            CountProcessedSites         = 0;
        /// <summary>
        /// Counted in parse_config_host for each location whose path has a part after the site name
        /// and whose nodes include the FTP signature path; reset with the site counter at the start
        /// of a run.
        /// </summary>
        public         long                            CountProcessedFTPAccounts   = 0;
        /// <summary>
        /// Expanded, sorted physical paths of every application and virtual directory, duplicates
        /// kept; rebuilt from scratch by make_list_folders on each run.
        /// </summary>
        public         List<String>                    Folders                     = new List<string>();

        /// <summary>
        /// Guards the two counters and the Sites clear in Clean; SRO has its own lock so logging
        /// never waits on progress updates.
        /// </summary>
        public         object                          _lock_progress              = new object();
        public         object                          _lock_sro                   = new object();

        /// <summary>
        /// When true, the web.config stage and every ServerManager query are skipped, so only the
        /// configuration file itself is read.
        /// </summary>
        private        bool                            offline_iis = false;

        /// <param name="path_to_app_host_cfg">[applicationHost.config] if '' so take default location</param>
        public IisConfigParse( String path_to_app_host_cfg = "", Boolean is_offline_mode = false, ConnectToUserInfo ctui = null )
        {
            this.offline_iis = is_offline_mode;

            // An explicit path is kept exactly as given; an empty or null one is built from the
            // IIS configuration directory plus the config subfolder and the
            // IisConfigNames.APPLICATION file name.
            if( String.IsNullOrEmpty( path_to_app_host_cfg ) )
            {
                if( ctui == null )
                {
                    path_to_app_host_cfg = IisHost.GetConfigPath() + @"\config\" + IisConfigNames.APPLICATION;
                }
                else
                {
                    // With ctui given, the two-argument overload of IisHost.GetConfigPath resolves
                    // the directory from it instead of the parameterless form.
                    path_to_app_host_cfg = IisHost.GetConfigPath( true, ctui ) + @"\config\" + IisConfigNames.APPLICATION;
                }
            }
            this.PathToApplicationHostConfig = path_to_app_host_cfg;
        }

        public void Run()
        {
            // Only starts the worker and returns at once; the entry added here records whether the
            // thread started, not whether parsing succeeded, which the worker's own entries in SRO
            // report later.
            StateResultObject   sro_local   = new StateResultObject();
            sro_local.ItemDescription = SysAppInfo.GetMethodName();
            try
            {
                this.thread_main = new Thread( new ThreadStart( main_handler ) );
                this.thread_main.Start( );

                sro_local.State     = StateResultConst.OK;
                sro_local.Message   = "IIS main handler. Started thread: " + this.thread_main.ManagedThreadId.ToString();
            }
            catch( Exception err_main ) 
            {
                sro_local.State     = StateResultConst.Error;
                sro_local.Message   = "IIS main handler. Error: " + err_main.ToString();
                sro_local.Result        = err_main;
                sro_local.TypeResult    = err_main.GetType();
            }
            // Added under _lock_sro because the started worker may already be appending its own
            // entries to the same list.
            lock( this._lock_sro ) { this.SRO.Add( sro_local ); }
        }

        public bool IsRunning()
        {
            Boolean ret_val = false;
            if( this.thread_main != null )
            {
                // True while the worker is alive; once it returns false after a Run, every stage
                // has finished and the lists can be read without the worker still writing to them.
                ret_val = this.thread_main.IsAlive || this.thread_main.ThreadState == System.Threading.ThreadState.Running;
            }

            return ret_val;
        }

        // Основной метод - запускается как поток
        // Запускается все последовательно для того чтобы можно было зафиксировать время и порядок выполения отдельных процессов
        private void main_handler( )
        {
            // Each stage returns its own StateResultObject, appended in stage order, so SRO shows
            // which step failed; a failed stage does not stop the ones after it, which then work
            // on whatever the earlier stages left in Sites.
            StateResultObject   sro_local   = null;
            lock( this._lock_progress )
            {
                // Only these two counters are reset here; each list is cleared by the stage that
                // fills it.
                this.CountProcessedSites        = 0;
                this.CountProcessedFTPAccounts  = 0;
            }

            // Оставим старый порядок запуска процедур.
            sro_local   = this.parse_config_host( this.PathToApplicationHostConfig );
            lock( this._lock_sro ) { this.SRO.Add( sro_local ); }

            // Needs Sites and their ConfigData from the host stage; it creates the Applications
            // and virtual directories that the web.config and folder stages walk.
            sro_local   = this.parse_site_applications( );
            lock( this._lock_sro ) { this.SRO.Add( sro_local ); }

            // In offline mode no web.config files are read, so applications and virtual
            // directories keep empty ConfigData and Locations, and CountProcessedSites stays zero.
            if( !this.offline_iis )
            {
                sro_local = this.parse_config_web_site();
                lock( this._lock_sro ) { this.SRO.Add( sro_local ); }
            }

            // Runs after the application stage because it reads the physical paths set there,
            // including the root directory path copied onto each application.
            sro_local = this.make_list_folders( false );
            lock( this._lock_sro ) { this.SRO.Add( sro_local ); }

            // Independent of the site stages: it reloads the host file on its own and builds Pools
            // from it.
            sro_local = this.parse_pools( this.PathToApplicationHostConfig );
            lock( this._lock_sro ) { this.SRO.Add( sro_local ); }            
        }

        // Make list all folders (for quotes later)
        private StateResultObject make_list_folders( Boolean remove_subdir = false )
        {
            // Starts as Error so that the exception path reports a failure without setting it;
            // only the normal end of the method switches it to OK.
            StateResultObject   sro_ret_val = new StateResultObject();
            sro_ret_val.State               = StateResultConst.Error;
            sro_ret_val.ItemDescription     = SysAppInfo.GetMethodName();
 
            // Cleared before the null check, so a run with no sites leaves Folders empty rather
            // than holding the previous run's paths.
            this.Folders.Clear();
            try
            {
                if( this.Sites != null )
                {
                    foreach( IIsConfigSite it_site in this.Sites )
                    {
                        foreach( IIsSiteApplication it_app in it_site.Applications )
                        {
                            // Applications and virtual directories without a physical path add
                            // nothing; the same folder used by several sites or applications
                            // appears once per use.
                            if( !String.IsNullOrEmpty( it_app.PhysicalPath ) )
                            {
                                this.Folders.Add( it_app.PhysicalPath.Trim() );
                            }

                            foreach( IIsSiteVirtualDirectory it_virt in it_app.VirtualDir )
                            {
                                if( !String.IsNullOrEmpty( it_virt.PhysicalPath ) )
                                {
                                    this.Folders.Add( it_virt.PhysicalPath.Trim() );
                                }
                            }
                        }
                    }
                    // Environment variables are expanded after collecting, using this process's
                    // environment, e.g. %SystemDrive%\inetpub\wwwroot becomes the inetpub\wwwroot
                    // folder on this machine's system drive.
                    for( Int32 i = 0; i < this.Folders.Count; i++ )
                    {
                        this.Folders[ i ] = System.Environment.ExpandEnvironmentVariables( this.Folders[ i ] );
                    }
                    // Sorted in place with the default string comparer; nothing is deduplicated.
                    this.Folders.Sort();
                }
            }
            catch( Exception exc )
            {
                sro_ret_val.Message     = "Error on parsing list fodlers.";
                sro_ret_val.Result      = exc;
                sro_ret_val.TypeResult  = exc.GetType();
                return sro_ret_val;
            }

            sro_ret_val.State   = StateResultConst.OK;
            sro_ret_val.Message = "Parsing list folders - count: " + this.Folders.Count.ToString();
            return sro_ret_val;
        }

        // Clean
        public void Clean()
        {
            // Resets only Sites, CountProcessedSites and SRO; Pools, Folders, the FTP count and
            // the default texts keep their values until the next run clears or overwrites them.
            lock( this._lock_progress )
            {
                this.CountProcessedSites    = 0;
                this.Sites.Clear();
            }

            lock( this._lock_sro )
            {
                this.SRO.Clear();
            }
        }

        #region Service: Pool parser

        // Parse POOLS and get default identity and runtimiversion if node defaults exists
        private StateResultObject parse_pools( String config_name )
        {
            // Loads the host file again into a fresh XmlDocument, reads pool defaults first, then
            // builds one IIsConfigPool per add element and finally overlays live status from
            // ServerManager unless offline.
            StateResultObject   sro_ret_val = new StateResultObject();
            sro_ret_val.State               = StateResultConst.Error;
            sro_ret_val.ItemDescription     = SysAppInfo.GetMethodName();

            // Cleared before loading, so a load failure returns Error with Pools left empty.
            this.Pools.Clear();
            try
            {
                XmlDocument     conf_doc    = new XmlDocument();
                // A null XmlResolver keeps Load from resolving external resources such as DTDs
                // referenced by the file.
                conf_doc.XmlResolver        = null;
                try
                {
                    conf_doc.Load( config_name );
                }
                catch( Exception exc )
                {
                    sro_ret_val.State       = StateResultConst.Error;
                    sro_ret_val.Message     = "Config not loaded for pools: " + config_name;
                    sro_ret_val.Result      = exc;
                    sro_ret_val.TypeResult  = exc.GetType();
                    return sro_ret_val;
                }
                XmlElement      conf_root           = conf_doc.DocumentElement;
                XmlNode         node_pooldef        = conf_root.SelectSingleNode( "/configuration/system.applicationHost/applicationPools/applicationPoolDefaults" );
                // Runtime version default comes from applicationPoolDefaults, falling back to
                // POOL_INFO.DEFAULT_ASPNET when the element or its managedRuntimeVersion attribute
                // is missing.
                String          def_runtime_ver     = POOL_INFO.DEFAULT_ASPNET;
                if( node_pooldef != null && node_pooldef.Attributes != null )
                {
                    def_runtime_ver = node_pooldef.Attributes[ "managedRuntimeVersion" ] != null ? node_pooldef.Attributes[ "managedRuntimeVersion" ].Value.ToString() : POOL_INFO.DEFAULT_ASPNET;
                }

                XmlNode         node_pool_process   = conf_root.SelectSingleNode( "/configuration/system.applicationHost/applicationPools/applicationPoolDefaults/processModel" );
                // Default identity comes from the processModel child of the defaults element; it
                // is used later only for pools whose own nodes carry no identityType.
                String          def_ntuser          = PoolManaged.UNKNOWN;
                if( node_pool_process != null && node_pool_process.Attributes != null )
                {
                    def_ntuser = node_pool_process.Attributes[ "identityType" ] != null ? node_pool_process.Attributes[ "identityType" ].Value.ToString() : PoolManaged.UNKNOWN;
                }

                try
                {
                    // Only add elements directly under applicationPools are pools; the defaults
                    // element is not one of them.
                    XmlNodeList     nodes_pool  = conf_root.SelectNodes( "/configuration/system.applicationHost/applicationPools/add" );
                    for( Int32 i = 0; i < nodes_pool.Count; i++ )
                    {
                        XmlNode     node_one        = nodes_pool[ i ];
                        if( node_one != null && node_one.Attributes != null )
                        {
                            IIsConfigPool   item                = new IIsConfigPool();
                            // A pool without a name gets POOL_INFO.DEFAULT_POOL_NAME; a missing
                            // runtime version inherits def_runtime_ver and a missing pipeline mode
                            // PoolManaged.INTEGRATED.
                            item.PoolName                       = node_one.Attributes[ "name" ] != null ? node_one.Attributes[ "name" ].Value.ToString() : POOL_INFO.DEFAULT_POOL_NAME;
                            item.VerAspNet                      = node_one.Attributes[ "managedRuntimeVersion" ] != null ? node_one.Attributes[ "managedRuntimeVersion" ].Value.ToString() : def_runtime_ver;
                            item.ManagedPipeline                = node_one.Attributes[ "managedPipelineMode" ] != null ? node_one.Attributes[ "managedPipelineMode" ].Value.ToString() : PoolManaged.INTEGRATED;

                            // The first ConfigData entry has schema path root and the add
                            // element's own attributes; get_child_node then appends the add
                            // element again with path add, followed by each descendant as
                            // add/child, add/child/grandchild and so on.
                            IIsConfigNodeData   cfg_pool_prop   = new IIsConfigNodeData( IisConfigTypes.HostConfig );
                            cfg_pool_prop.IisSchemaPath         = "root";
                            parse_attributes( node_one.Attributes, cfg_pool_prop.Attributes );
                            item.ConfigData.Add( cfg_pool_prop );

                            List<IIsConfigNodeData>     pool_node_data  = new List<IIsConfigNodeData>();
                            // The nodes appended to pool_node_data are the useful result; the
                            // returned node only overwrites node_one, which is not read again in
                            // this iteration.
                            node_one = this.get_child_node( node_one, pool_node_data, "" );
                            item.ConfigData.AddRange( pool_node_data );

                            foreach( var v in item.ConfigData )
                            {
                                // Searches every entry for an identityType attribute,
                                // case-insensitive; the loop has no break, so the last entry in
                                // traversal order that has one sets Identity.
                                IIsConfigAttribute  attr    = v.Attributes.Find( delegate( IIsConfigAttribute ia ) { return ia.Name.Equals( "identityType", StringComparison.OrdinalIgnoreCase ); } );
                                if( attr != null )
                                {
                                    item.Identity = attr.Value;
                                }
                            }

                            this.Pools.Add( item );
                        }
                    }
                    // Second pass fills the inherited default identity for every pool whose own
                    // nodes gave none.
                    foreach( var v in this.Pools )
                    {
                        if( String.IsNullOrEmpty( v.Identity ) )
                        {
                            v.Identity = def_ntuser;
                        }
                    }

                    // LIVE INFORMATION
                    try
                    {
                        if( !this.offline_iis )
                        {
                        using( ServerManager iis_manager = new ServerManager() )
                        {
                            foreach( ApplicationPool ap in iis_manager.ApplicationPools )
                            {
                                // Live pools are matched to parsed ones by name, case-insensitive;
                                // live pools absent from the file are ignored, and parsed pools
                                // not found on the server keep whatever Status they had.
                                IIsConfigPool   pool_info   = this.Pools.Find( delegate( IIsConfigPool pc ) { return pc.PoolName.Equals( ap.Name, StringComparison.OrdinalIgnoreCase ); } );
                                if( pool_info != null )
                                {
                                    var _status = ap.State;
                                    // The three checks run in sequence and each may overwrite the
                                    // previous assignment, so when more than one matches, the
                                    // later one stands.
                                    if( _status.HasFlag( Microsoft.Web.Administration.ObjectState.Started ) || _status.HasFlag( Microsoft.Web.Administration.ObjectState.Starting ) )
                                    {
                                        pool_info.Status = PoolStatus.STARTED;
                                    }

                                    if( _status.HasFlag( Microsoft.Web.Administration.ObjectState.Stopped ) || _status.HasFlag( Microsoft.Web.Administration.ObjectState.Stopping ) )
                                    {
                                        pool_info.Status = PoolStatus.STOPPED;
                                    }

                                    if( _status.HasFlag( Microsoft.Web.Administration.ObjectState.Unknown ) )
                                    {
                                        pool_info.Status = PoolStatus.UNKNOWN;
                                    }
                                }
                            }
                        }
                        }
                    }
                    catch( Exception exc )
                    {
                        // A failed live query is logged as NotFound with its own description and
                        // does not change this stage's result, which still becomes OK below.
                        StateResultObject   sro     = new StateResultObject();
                        sro.State                   = StateResultConst.NotFound;
                        sro.ItemDescription         = SysAppInfo.GetMethodName() + "::pool-online";
                        sro.Message                 = "Online pools: " + exc.Message;
                        sro.Result                  = exc;
                        sro.TypeResult              = exc.GetType();
                        lock( this._lock_sro ) { this.SRO.Add( sro ); }
                    }

                    // Same element as node_pooldef, kept as raw XML for SaveToFile; if it is
                    // missing, DefaultAppPoolsText keeps its earlier value.
                    XmlNode         app_def         = conf_root.SelectSingleNode( "/configuration/system.applicationHost/applicationPools/applicationPoolDefaults" );
                    if( app_def != null )
                    {
                        this.DefaultAppPoolsText    = app_def.OuterXml.ToString();
                    }
                    sro_ret_val.State       = StateResultConst.OK;
                    sro_ret_val.Message     = "Parsing pools - count: " + this.Pools.Count.ToString();
                }
                catch( Exception err_node )
                {
                    // An exception while walking the pool nodes returns Error at once, leaving
                    // Pools with the entries added before the failure.
                    sro_ret_val.State       = StateResultConst.Error;
                    sro_ret_val.Message     = "Parse pools (node): " + err_node.ToString();
                    sro_ret_val.Result      = err_node;
                    sro_ret_val.TypeResult  = err_node.GetType();
                    return sro_ret_val;
                }
            }
            catch( Exception err_pool )
            {
                // Catches anything thrown outside the inner block, such as while reading the pool
                // defaults.
                sro_ret_val.State       = StateResultConst.Error;
                sro_ret_val.Message     = "Parse pools :" + err_pool.ToString();
                sro_ret_val.Result      = err_pool;
                sro_ret_val.TypeResult  = err_pool.GetType();
            }

            return sro_ret_val;
        }

        #endregion

        #region for "site" item

        // Parse config file: get property for Applications and VirtDirs
        private StateResultObject parse_site_applications()
        {
            // Relies on each site's ConfigData being in document order from get_child_node, so an
            // application's own entry comes before the entries nested inside it.
            StateResultObject sro_ret_val   = new StateResultObject();
            sro_ret_val.State               = StateResultConst.Error;
            sro_ret_val.ItemDescription     = SysAppInfo.GetMethodName();
            
            // w_app is the application most recently created; the root directory and virtual
            // directory entries that follow attach to it.
            IIsSiteApplication  w_app       = null;
            String              temp_path   = "";
            try
            {
                foreach( IIsConfigSite single_site in this.Sites )
                {
                    // Schema paths containing IisShemaNames.XML_SITE_APP cover both the
                    // application entry itself, which matches exactly, and the longer paths of
                    // nodes nested inside it.
                    List<IIsConfigNodeData>     find_nodes      = single_site.ConfigData.FindAll( delegate( IIsConfigNodeData dlg ) { return dlg.IisSchemaPath.Contains( IisShemaNames.XML_SITE_APP ); } );
                    if( find_nodes != null )
                    {
                        foreach( IIsConfigNodeData sn in find_nodes )
                        {
                            // Every matched entry is read for its path attribute, which is "" when
                            // absent.
                            temp_path = this.get_attr_cfg( "path", sn.Attributes );
                            // An exact match opens a new application with its path, pool and short
                            // name from get_brief_name.
                            if( sn.IisSchemaPath.Equals( IisShemaNames.XML_SITE_APP, StringComparison.OrdinalIgnoreCase ) )
                            {
                                w_app       = new IIsSiteApplication();
                                w_app.Path  = temp_path;
                                w_app.Pool  = this.get_attr_cfg( "applicationPool", sn.Attributes );
                                w_app.Name  = this.get_brief_name( temp_path );
                                single_site.Applications.Add( w_app );
                            }
                            else if( temp_path == "/" )
                            {
                                if( w_app != null ) { w_app.PhysicalPath = this.get_attr_cfg( "physicalPath", sn.Attributes ); }
                            }
                            else
                            {
                                // Any other nested entry becomes a virtual directory, kept only
                                // when both its path and physical path are non-empty, so nested
                                // settings without a path attribute are dropped here.
                                IIsSiteVirtualDirectory     w_virt_app  = new IIsSiteVirtualDirectory();
                                w_virt_app.Path                         = temp_path;
                                w_virt_app.PhysicalPath                 = this.get_attr_cfg( "physicalPath", sn.Attributes );
                                w_virt_app.Name                         = this.get_brief_name( temp_path );
                                if( !String.IsNullOrEmpty( w_virt_app.Path ) && !String.IsNullOrEmpty( w_virt_app.PhysicalPath ) )
                                { 
                                    w_app.VirtualDir.Add( w_virt_app ); 
                                }
                            }
                        }
                    }
                }
            }
            catch( Exception err_node )
            {
                // Any exception ends the whole stage with Error; sites already processed keep the
                // applications added to them.
                sro_ret_val.Message         = "Error on parsing site for app. and virt.dir.";
                sro_ret_val.Result          = err_node;
                sro_ret_val.TypeResult      = err_node.GetType();
                return sro_ret_val;
            }

            sro_ret_val.State       = StateResultConst.OK;
            sro_ret_val.Message     = "Parsing site: applications and virtual directory.";
            return sro_ret_val;
        }

        /// <summary>
        /// Formats parse_web_config's result for inspection: one line per key with its node count,
        /// then one line per node with schema path and attributes. The "" key for settings outside
        /// any location sorts before every non-empty key.
        /// </summary>
        public String debug_parse_web_config_by_file( String filename )
        {
            String                                          s       = "";
            // A file that fails to load gives an empty list, so the result is "" and the error
            // appears only in SRO.
            SortedList< string, List<IIsConfigNodeData> >   sort    = this.parse_web_config( filename );
            for( Int32 i = 0; i < sort.Count; i++ )
            {
                s += sort.Keys[ i ] + " = " + sort.Values[ i ].Count + "\r\n";
                foreach( IIsConfigNodeData node in sort.Values[ i ] )
                {
                    s += node.IisSchemaPath + " = " + node.DebugAttributesToString() + "\r\n";
                }
            }
            return s;
        }

        // WEB.CONFIG - parse configs
        private StateResultObject parse_config_web_site()
        {
            StateResultObject sro_ret_val       = new StateResultObject();
            sro_ret_val.State                   = StateResultConst.Error;
            sro_ret_val.ItemDescription         = SysAppInfo.GetMethodName();

            SortedList< string, List<IIsConfigNodeData> >   parse_info              = null;
            // Runs without its own try: parse_web_config logs its load and parse errors itself and
            // returns what it got, so one bad file does not stop the loop.
            foreach( IIsConfigSite site_item in this.Sites )
            {
                foreach( IIsSiteApplication app in site_item.Applications )
                {
                    // Looks for web.config directly in the expanded physical folder; subfolders
                    // are not searched, and a folder without the file is skipped silently.
                    String  path_to_web_config  = Environment.ExpandEnvironmentVariables( app.PhysicalPath ) + @"\web.config";
                    if( File.Exists( path_to_web_config ) )
                    {
                        lock( this._lock_sro )
                        {
                            this.SRO.Add( new StateResultObject( StateResultConst.Found, "App. Found: " + path_to_web_config ) );
                        }

                        // Keys other than "" are location paths from the file and go to Locations;
                        // the "" bucket holds settings outside any location and is appended to
                        // ConfigData.
                        parse_info  = this.parse_web_config( path_to_web_config );
                        if( parse_info != null )
                        {
                            for( Int32 i = 0; i < parse_info.Count; i++ )
                            {
                                if( parse_info.Keys[ i ] != "" )
                                {
                                    app.Locations.Add( parse_info.Keys[ i ], parse_info.Values[ i ] );
                                }
                                else
                                {
                                    app.ConfigData.AddRange( parse_info.Values[ i ] );
                                }
                            }
                        }

                        lock( this._lock_sro )
                        {
                            this.SRO.Add( new StateResultObject(StateResultConst.OK, "App. Done parsing: " + path_to_web_config ) );
                        }
                    }

                    // Virtual directories are checked even when the application itself has no
                    // web.config, and their results are filed the same way.
                    foreach( IIsSiteVirtualDirectory v_dir in app.VirtualDir )
                    {
                        String  path_to_web_config_virtd    = Environment.ExpandEnvironmentVariables( v_dir.PhysicalPath ) + @"\web.config";
                        if( File.Exists( path_to_web_config_virtd ) )
                        {
                            lock( this._lock_sro )
                            {
                                this.SRO.Add( new StateResultObject( StateResultConst.Found, "VirtDir. Found: " + path_to_web_config_virtd ) );
                            }
                            parse_info  = this.parse_web_config( path_to_web_config_virtd );
                            
                            if( parse_info != null )
                            {
                                for( Int32 i = 0; i < parse_info.Count; i++ )
                                {
                                    if( parse_info.Keys[ i ] != "" )
                                    {
                                        v_dir.Locations.Add( parse_info.Keys[ i ], parse_info.Values[ i ] );
                                    }
                                    else
                                    {
                                        v_dir.ConfigData.AddRange( parse_info.Values[ i ] );
                                    }
                                }
                            }

                            lock( this._lock_sro )
                            {
                                this.SRO.Add( new StateResultObject( StateResultConst.Found, "VirtDir. Done parsing: " + path_to_web_config_virtd ) );
                            }
                        }
                    }
                }

                // Counted per site after all its applications, so other threads polling under
                // _lock_progress see the number of sites finished.
                lock( this._lock_progress )
                {
                    this.CountProcessedSites++;
                }
            }




            // Always ends OK; problems with single files appear only as their own SRO entries.
            sro_ret_val.State   = StateResultConst.OK;
            sro_ret_val.Message = "Parsing site/item WEB.CONFIG: Done.";
            return sro_ret_val;
        }

        // get INFORMATION from WEB.CONFIG
        // return : list object for PATH NODES
        private SortedList< string, List<IIsConfigNodeData> > parse_web_config( string path_to_webconfig )
        {
            // Returns an empty list, never null, when the file cannot be loaded, and logs the load
            // error to SRO itself.
            SortedList< string, List<IIsConfigNodeData> >   ret_val     = new SortedList< string, List<IIsConfigNodeData> >();
           
            // try read webconfig and save above
            XmlDocument     conf_doc    = new XmlDocument();
            conf_doc.XmlResolver        = null;
            try
            {
                conf_doc.Load( path_to_webconfig ); 
            }
            catch( Exception exc )
            {
                StateResultObject   sro = new StateResultObject();
                sro.ItemDescription     = SysAppInfo.GetMethodName();
                sro.State               = StateResultConst.Error;
                sro.Message             = "Web.Config not loaded: " + path_to_webconfig;
                sro.Result              = exc;
                sro.TypeResult          = exc.GetType();
                lock( this._lock_sro ) { this.SRO.Add( sro ); }
                return ret_val;
            }

            try
            {
                List<IIsConfigNodeData>   ret_data   = new List<IIsConfigNodeData>();
                // GetElementsByTagName finds every configuration element at any depth; each one
                // found is flattened into ret_data with schema paths starting at configuration.
                var                       node_list  = conf_doc.GetElementsByTagName( "configuration" );
                for( Int32 i = 0; i < node_list.Count; i++ )
                {
                    var node = node_list[ i ];
                    if( node != null && node.Attributes != null )
                    {
                        try
                        {
                            // A failure in one configuration element is logged and the next one is
                            // processed; nodes already appended before the failure stay in
                            // ret_data.
                            node = this.get_child_node( node, ret_data, "" );
                        }
                        catch( Exception exc )
                        {
                            StateResultObject   sro = new StateResultObject();
                            sro.ItemDescription     = SysAppInfo.GetMethodName();
                            sro.State               = StateResultConst.Error;
                            sro.Message             = "Parse node. Error: " + exc.ToString();
                            sro.Result              = exc;
                            sro.TypeResult          = exc.GetType();
                            lock( this._lock_sro ) { this.SRO.Add( sro ); }
                            continue;
                        }
                    }
                }
                // remove empty nodes
                ret_data.RemoveAll( n => n.Attributes.Count == 0 && n.IisSchemaPath.IndexOf( "/clear" ) < 0 );

                // separe data
                List<IIsConfigNodeData>     location_nodes      = null;
                // The filter just above drops attribute-less nodes except those whose path
                // contains /clear, since a bare clear element still carries meaning; text and
                // comment children, named #text or #comment with no attributes, are removed by it
                // too. temp_location_path starts as "" and then holds the last location key
                // opened.
                String                      temp_location_path  = "";
                foreach( var config_node in ret_data )
                {
                    // Retagged here because get_child_node labels every node it creates as host
                    // config.
                    config_node.ConfigType = IisConfigTypes.WebConfig;

                    // The <location> element itself opens its key from its path attribute, or
                    // takes up the key again for a repeated path. Its descendants have "/location"
                    // in their schema path too, so they fall through to the else branch and attach
                    // to the last key opened.
                    if( config_node.IisSchemaPath.Contains( "/location" ) )
                    {
                        if( config_node.IisSchemaPath.EndsWith( "/location" ) )
                        {
                            // A location without a path attribute gets key "", the same bucket
                            // that holds settings outside any location.
                            temp_location_path = this.get_attr_cfg( "path", config_node.Attributes );
                            if( !ret_val.ContainsKey( temp_location_path ) )
                            {
                                ret_val.Add( temp_location_path, new List<IIsConfigNodeData>() );
                            }
                        }
                        else
                        {
                            location_nodes  = ret_val[ temp_location_path ];
                            location_nodes.Add( config_node );
                            ret_val[ temp_location_path ]   = location_nodes;
                        }
                    }
                    else
                    {
                        // Created on first use, so a file whose content is all inside location
                        // elements has no "" key.
                        if( !ret_val.ContainsKey( "" ) )
                        {
                            ret_val.Add( "", new List<IIsConfigNodeData>() );
                        }

                        location_nodes  = ret_val[ "" ];
                        location_nodes.Add( config_node );
                        ret_val[ "" ]   = location_nodes;
                    }
                }
            }
            catch( Exception exc )
            {
                // A failure while splitting returns the keys filled so far, after logging the
                // error.
                StateResultObject   sro     = new StateResultObject();
                sro.State                   = StateResultConst.Error;
                sro.Message                 = "Error: Parse web.confing in <configuration>";
                sro.Result                  = exc;
                sro.TypeResult              = exc.GetType();
                sro.ItemDescription         = SysAppInfo.GetMethodName();
                lock( this._lock_sro ) { this.SRO.Add( sro ); }
                return ret_val;
            }

            return ret_val;
        }

        private String get_brief_name( String xml_path )
        {
            // Keeps only the last segment: /app1/sub loses its leading slash to become app1/sub,
            // then its last slash at index 4 leaves sub; /app gives app, and / gives "".
            String  ret_val = xml_path;

            if( xml_path.IndexOf( '/' ) == 0 )
            {
                ret_val = xml_path.Substring( 1 );
            }

            Int32   last_slash  = ret_val.LastIndexOf( '/' );

            if( last_slash > 0 )
            {
                ret_val = ret_val.Substring( last_slash + 1 );
            }

            return ret_val;
        }

        private String get_attr_cfg( String name, List<IIsConfigAttribute> attr )
        {
            String  ret_val = "";

            // First attribute whose name matches case-insensitively; its value is trimmed, and a
            // missing attribute or empty value gives "".
            var     finder  = attr.Find( delegate( IIsConfigAttribute c ) { return c.Name.Equals( name, StringComparison.OrdinalIgnoreCase ); } );
            if( finder != null && !String.IsNullOrEmpty( finder.Value ) )
            {
                ret_val = finder.Value.Trim();
            }

            return ret_val;
        }

        // LIVE information
        private List<IIsConfigNodeData> get_iis_live_info( String sitename )
        {
            // Returns an empty list for an empty name, for a site the live server lookup gives
            // null for, or when the query throws.
            List<IIsConfigNodeData>     ret_val = new List<IIsConfigNodeData>();

            if( !String.IsNullOrEmpty( sitename ) )
            {
                try
                {
                    using( ServerManager iis_manager = new ServerManager() )
                    {
                        // Looked up by name on the live server, so the live data depends on the
                        // site in the file having the same name as a site on this machine.
                        Site site = iis_manager.Sites[ sitename ];
                        if( site != null )
                        {
                            foreach( Microsoft.Web.Administration.Binding bind in site.Bindings )
                            {
                                // Only https bindings contribute; each gives one node whose schema
                                // path joins the binding schema's name, the SSLCertHash segment
                                // and the binding information string.
                                if( bind.Protocol.Equals("https", StringComparison.OrdinalIgnoreCase ) )
                                {
                                    //  SSL hash
                                    String hash_path = bind.Schema.Name + "\\SSLCertHash\\";
                                    hash_path += bind.BindingInformation;

                                    IIsConfigNodeData cfg_node      = new IIsConfigNodeData( IisConfigTypes.HostConfig );
                                    cfg_node.IisSchemaPath          = hash_path;

                                    IIsConfigAttribute attr         = new IIsConfigAttribute();
                                    attr.Name                       = "CertHash";
                                    // The hash bytes are stored as hex, as the host file writes them.
                                    attr.Value                      = BitConverter.ToString( bind.CertificateHash ).Replace( "-", "" );
                                    cfg_node.Attributes.Add( attr );

                                    attr                            = new IIsConfigAttribute();
                                    attr.Name                       = "StoreName";
                                    // Store name as the binding reports it, alongside the hash so
                                    // both can be serialized together.
                                    attr.Value                      = bind.CertificateStoreName;
                                    cfg_node.Attributes.Add( attr );

                                    ret_val.Add( cfg_node );
                                }
                            }

                            // Started is kept when reading State throws, so a site whose state
                            // cannot be read is reported as started.
                            Microsoft.Web.Administration.ObjectState    state   = Microsoft.Web.Administration.ObjectState.Started;
                            try
                            {
                                state = site.State;
                            }
                            catch
                            {
                            }
                            
                            //  SITE STATE
                            IIsConfigNodeData node          = new IIsConfigNodeData( IisConfigTypes.HostConfig );
                            node.IisSchemaPath              = @"\site\state\";

                            IIsConfigAttribute attr_state   = new IIsConfigAttribute();
                            attr_state.Name                 = "State";
                            // Stored as the enum's numeric value converted to text, not as its
                            // name.
                            attr_state.Value                = Convert.ToInt16(state).ToString();
                            node.Attributes.Add( attr_state );
                            ret_val.Add( node );
                        }
                    }
                }
                catch( Exception exc )
                {
                    // As for pools, a live-query failure is logged as NotFound and the parsed site
                    // stays in the list.
                    StateResultObject   sro     = new StateResultObject();
                    sro.State                   = StateResultConst.NotFound;
                    sro.ItemDescription         = SysAppInfo.GetMethodName() + "::site-online";
                    sro.Message                 = "Online site " + sitename + ": " + exc.Message;
                    sro.Result                  = exc;
                    sro.TypeResult              = exc.GetType();
                    lock( this._lock_sro ) { this.SRO.Add( sro ); }
                }
            }

            return ret_val;
        }

        // HOST: General method to parse site info
        private StateResultObject parse_config_host( string config_name )
        {
            StateResultObject   sro_ret_val = new StateResultObject();
            sro_ret_val.ItemDescription     = SysAppInfo.GetMethodName();

            // Cleared before loading, so a failed load returns Error with Sites empty and the
            // later stages have nothing to walk.
            this.Sites.Clear();
            XmlDocument     conf_doc    = new XmlDocument();
            conf_doc.XmlResolver        = null;
            try
            {
                conf_doc.Load( config_name );
            }
            catch( Exception exc )
            {
                sro_ret_val.State       = StateResultConst.Error;
                sro_ret_val.Message     = "Config not loaded: " + config_name;
                sro_ret_val.Result      = exc;
                sro_ret_val.TypeResult  = exc.GetType();
                return sro_ret_val;
            }

            // get sites<site>
            try
            {
                // Every element named site anywhere in the file is taken, not only those under the
                // sites element.
                XmlNodeList     xml_nodes       = conf_doc.GetElementsByTagName( "site" );
                for( Int32 i = 0; i < xml_nodes.Count; i++ )
                {
                    XmlNode     node_one        = xml_nodes[ i ];
                    if( node_one != null && node_one.Attributes != null )
                    {
                        IIsConfigSite   item    = new IIsConfigSite();
                        // A missing name or id falls back to the IisDefaultData not-found
                        // constants.
                        item.SiteName           = node_one.Attributes[ "name" ] != null ? node_one.Attributes[ "name" ].Value.ToString() : IisDefaultData.SITE_NAME_NOT_FOUND;
                        item.ID                 = node_one.Attributes[ "id" ] != null ? node_one.Attributes[ "id" ].Value.ToString() : IisDefaultData.SITE_ID_NOT_FOUND;
                        
                        // ConfigData starts with a root entry holding the site element's
                        // attributes; get_child_node then adds the site element again with path
                        // site, followed by each descendant as site/child and deeper.
                        IIsConfigNodeData   cfg_site_prop   = new IIsConfigNodeData( IisConfigTypes.HostConfig );
                        cfg_site_prop.IisSchemaPath         = "root";
                        parse_attributes( node_one.Attributes, cfg_site_prop.Attributes );
                        item.ConfigData.Add( cfg_site_prop );

                        // Get for site: all bindings and all children + attributes //
                        List<IIsConfigNodeData>     site_node_data  = new List<IIsConfigNodeData>();
                        node_one                                    = this.get_child_node( node_one, site_node_data, "" );
                        item.ConfigData.AddRange( site_node_data );

                        // LIVE DATA 
                        if( !this.offline_iis )
                        {
                            // Live nodes, the https certificate hashes and the site state, are
                            // appended after the file nodes.
                            site_node_data                              = this.get_iis_live_info( item.SiteName );
                            item.ConfigData.AddRange( site_node_data );
                        }

                        this.Sites.Add( item );
                    }
                }
            }
            catch( Exception exc )
            {
                sro_ret_val.State       = StateResultConst.Error;
                sro_ret_val.Message     = "Parse sites in <site>: " + exc.ToString();
                sro_ret_val.Result      = exc;
                sro_ret_val.TypeResult  = exc.GetType();
                return sro_ret_val;
            }

            // get properties by location
            try
            {
                // Every location element in the file is read; only those whose path starts with
                // the name of a parsed site are kept.
                XmlNodeList     collector   = conf_doc.GetElementsByTagName( "location" );
                for( Int32 i = 0; i < collector.Count; i++ )
                {
                    XmlNode     node_one        = collector[ i ];
                    if( node_one != null && node_one.Attributes != null )
                    {
                        // build temp part
                        String  key_suffix  = "";
                        // key_suffix collects the location's other attributes, each as the literal
                        // text /t followed by name, = and value.
                        foreach( XmlAttribute attr in node_one.Attributes )
                        {
                            if( attr.Name != "path" )
                            {
                                key_suffix += "/t" + attr.Name + "=" + attr.Value;
                            }
                        }
                        
                        // A missing path gives the not-found constant; an empty path attribute is
                        // skipped.
                        String  temp_path   = node_one.Attributes[ "path" ] != null ? node_one.Attributes[ "path" ].Value.ToString() : IisDefaultData.SITE_NAME_NOT_FOUND;
                        if( !String.IsNullOrEmpty( temp_path ) )
                        {
                            // The site name is the part before the first slash, e.g. Default Web
                            // Site/app1 gives Default Web Site.
                            String  site_name   = this.get_site_name_from_path( temp_path );
                            IIsConfigSite   find_site   = this.Sites.Find( delegate( IIsConfigSite cs ) { return cs.SiteName.Equals( site_name, StringComparison.OrdinalIgnoreCase ); } );
                            if( find_site != null )
                            {
                                List<IIsConfigNodeData> collect     = new List<IIsConfigNodeData>();
                                node_one                            = this.get_child_node( node_one, collect, "" );
                                // The first location for a path is keyed by the path alone; a
                                // repeat gets the path, /t and the suffix, e.g. Default Web Site
                                // with overrideMode="Deny" gives Default Web
                                // Site/t/toverrideMode=Deny. A repeat whose suffixed key also
                                // exists is not stored.
                                if( !find_site.Locations.ContainsKey( temp_path ) )
                                {
                                    find_site.Locations.Add( temp_path, collect );
                                }
                                else
                                {
                                    String      cust_key    = temp_path + "/t" + key_suffix;
                                    if( !find_site.Locations.ContainsKey( cust_key ) )
                                    {
                                        find_site.Locations.Add( cust_key, collect );
                                    }
                                }

                                // for FTP we need count of all accounts
                                var            nftp_find  = collect.Find( delegate( IIsConfigNodeData mk ) { return mk.IisSchemaPath.Equals( GA_SPACE.SIG_FTP_LOCATION, StringComparison.OrdinalIgnoreCase ); } );
                                // Counted only when the path has a part after the site name, e.g.
                                // ftpsite/user, and the flattened nodes include the
                                // GA_SPACE.SIG_FTP_LOCATION schema path.
                                if( nftp_find != null && temp_path.IndexOf('/') > 0 )
                                {
                                    this.CountProcessedFTPAccounts++;
                                }
                            }
                        }
                    }
                }
            }
            catch( Exception exc )
            {
                sro_ret_val.State       = StateResultConst.Error;
                sro_ret_val.Message     = "Parse sites in <location>";
                sro_ret_val.Result      = exc;
                sro_ret_val.TypeResult  = exc.GetType();
                return sro_ret_val;
            }

            // clean from <clear/> empty sections
            try
            {
                // Same empty-node filter as for web.config, applied to each site's ConfigData and
                // every location list once all locations are gathered.
                foreach( IIsConfigSite item in this.Sites )
                {
                    item.ConfigData.RemoveAll( n => n.Attributes.Count == 0 && n.IisSchemaPath.IndexOf( "/clear" ) < 0 );
                    foreach( String k in item.Locations.Keys )
                    {
                        var     lst = item.Locations[ k ];
                        if( lst != null )
                        {
                            lst.RemoveAll( n => n.Attributes.Count == 0 && n.IisSchemaPath.IndexOf( "/clear" ) < 0 );
                        }
                    }
                }
            }
            catch( Exception exc )
            {
                sro_ret_val.State       = StateResultConst.Error;
                sro_ret_val.Message     = "Clean";
                sro_ret_val.Result      = exc;
                sro_ret_val.TypeResult  = exc.GetType();
                return sro_ret_val;
            }

            // for faster serialize
            // GET NODES WITH DEFAULT SITES
            try
            {
                // The defaults elements are kept as raw XML for SaveToFile; a missing element
                // leaves its field at its earlier value.
                XmlNode node    = conf_doc.SelectSingleNode( "/configuration/system.applicationHost/sites/siteDefaults" );
                if( node != null )
                {
                    this.DefaultSitesText = node.OuterXml.ToString();
                }
            }
            catch( Exception exc )
            {
                sro_ret_val.State       = StateResultConst.Error;
                sro_ret_val.Message     = "Get deaults for sites: " + exc.ToString();
                sro_ret_val.Result      = exc;
                sro_ret_val.TypeResult  = exc.GetType();
                return sro_ret_val;
            }

            try
            {
                XmlNode node    = conf_doc.SelectSingleNode( "/configuration/system.applicationHost/sites/applicationDefaults" );
                if( node != null )
                {
                    this.DefaultApplicationsText = node.OuterXml.ToString();
                }
            }
            catch( Exception exc )
            {
                sro_ret_val.State       = StateResultConst.Error;
                sro_ret_val.Message     = "Get defaults for applications: " + exc.ToString();
                sro_ret_val.Result      = exc;
                sro_ret_val.TypeResult  = exc.GetType();
                return sro_ret_val;
            }

            try
            {
                XmlNode node    = conf_doc.SelectSingleNode( "/configuration/system.applicationHost/sites/virtualDirectoryDefaults" );
                if( node != null )
                {
                    this.DefaultVirtDirText = node.OuterXml.ToString();
                }
            }
            catch( Exception exc )
            {
                sro_ret_val.State       = StateResultConst.Error;
                sro_ret_val.Message     = "Get deaults for vdir: " + exc.ToString();
                sro_ret_val.Result      = exc;
                sro_ret_val.TypeResult  = exc.GetType();
                return sro_ret_val;
            }

            try
            {
                // Takes the system.webServer section directly under configuration, the server-wide
                // settings.
                XmlNode node    = conf_doc.SelectSingleNode( "/configuration/system.webServer" );
                if( node != null )
                {
                    this.DefaultSystemWebServerText = node.OuterXml.ToString();
                }
            }
            catch( Exception exc )
            {
                sro_ret_val.State       = StateResultConst.Error;
                sro_ret_val.Message     = "Get deaults for vdir: " + exc.ToString();
                sro_ret_val.Result      = exc;
                sro_ret_val.TypeResult  = exc.GetType();
                return sro_ret_val;
            }

            sro_ret_val.State       = StateResultConst.OK;
            sro_ret_val.Message     = "Parsing it fine.";
            return sro_ret_val;
        }
        // Get real site name from path: cut to "/" character
        private String get_site_name_from_path( String path )
        {
            // A path starting with / or without any / is returned whole and untrimmed; otherwise
            // the part before the first / is trimmed.
            String  ret_val = path;
            Int32   end_part_path   = path.IndexOf( '/' );

            if( end_part_path > 0 )
            {
                ret_val = path.Substring( 0, end_part_path ).Trim();
            }

            return ret_val;
        }


        // Get nodes from XML [applicationHost.config]
        private XmlNode get_child_node( XmlNode n, List<IIsConfigNodeData> cfgn, String parent_path )
        {
            // Walks the subtree in pre-order and appends one IIsConfigNodeData per node to cfgn,
            // so parents always precede their children. A leaf returns null and a parent returns
            // its last child's result, so the return value is null in every case; the list is the
            // output.
            XmlNode     ret_val     = null;
            String      temp_path   = "";

            if( String.IsNullOrEmpty( parent_path ) )
            {
                // The top call uses the node's own name, e.g. site; each child gets parent/child,
                // e.g. site/application/virtualDirectory.
                temp_path = n.Name;
            }
            else
            {
                temp_path = parent_path + "/" + n.Name;
            }

            IIsConfigNodeData   temp    = new IIsConfigNodeData( IisConfigTypes.HostConfig );
            temp.IisSchemaPath          = temp_path;
            this.parse_attributes( n.Attributes, temp.Attributes );
            cfgn.Add( temp );

            // Every child node is visited, including text and comment nodes, whose names are #text
            // or #comment and which have no attributes.
            if( n.HasChildNodes )
            {
                foreach( XmlNode iter in n.ChildNodes )
                {
                    ret_val = this.get_child_node( iter, cfgn, temp_path );
                }
            }

            return ret_val;
        }

        // Get all attribute nodes
        private void parse_attributes( XmlAttributeCollection attr, List<IIsConfigAttribute> attributes )
        {
            // Attributes is null for non-element nodes, which then get an empty attribute list.
            if( attr != null )
            {
                foreach( XmlAttribute iter in attr )
                {
                    IIsConfigAttribute  temp    = new IIsConfigAttribute();
                    temp.Name                   = iter.Name;
                    temp.Value                  = iter.Value.ToString();
                    attributes.Add( temp );
                }
            }
        }

        // Save to text file
        public Boolean SaveToFile( String path_to_file )
        {
            // Writes every site, then every pool, then the five raw default texts to one file,
            // logging the outcome to SRO and returning whether it succeeded.
            Boolean ret_val = false;

            StateResultObject   sro = new StateResultObject();
            sro.ItemDescription     = SysAppInfo.GetMethodName();

            String  txt = "";
            try
            {
                // Overwrites any existing file, since append is false, and writes UTF-8 text.
                using( StreamWriter sw = new StreamWriter( path_to_file, false, System.Text.Encoding.UTF8 ) )
                {
                    foreach( IIsConfigSite ssite in this.Sites )
                    {
                        // Each site is built as one string: a header with ID and name, its
                        // ConfigData, its locations, then each application with its ConfigData,
                        // virtual directories and their locations, and the application's own
                        // locations. Every node is its config type, tab, schema path, then
                        // name-tab-value pairs, all between IisGaSavedFile markers.
                        txt = IisGaSavedFile.ST001 + ssite.ID + "\t" + ssite.SiteName + IisGaSavedFile.ST002;
                        foreach( IIsConfigNodeData node in ssite.ConfigData )
                        {
                            txt += IisGaSavedFile.SCF001 + node.ConfigType.ToString() + "\t" + node.IisSchemaPath + IisGaSavedFile.SCF002;
                            foreach( IIsConfigAttribute attr in node.Attributes )
                            {
                                txt += attr.Name + "\t" + attr.Value + IisGaSavedFile.SA000;
                            }
                        }
                        txt += IisGaSavedFile.STEND;
                        foreach( String iloc in ssite.Locations.Keys )
                        {
                            txt += IisGaSavedFile.STLOC001 + iloc + IisGaSavedFile.STLOC002;
                            foreach( IIsConfigNodeData loc_item in ssite.Locations[ iloc ] )
                            {
                                txt += IisGaSavedFile.SCF001 + loc_item.ConfigType.ToString() + "\t" + loc_item.IisSchemaPath + IisGaSavedFile.SCF002;
                                foreach( IIsConfigAttribute attr in loc_item.Attributes )
                                {
                                    txt += attr.Name + "\t" + attr.Value + IisGaSavedFile.SA000;
                                }
                            }
                        }
                        txt += IisGaSavedFile.STLOCEND;
                        foreach( IIsSiteApplication app in ssite.Applications )
                        {
                            txt += IisGaSavedFile.STAPP001 + app.Name + "\t" + app.Path + "\t" + app.PhysicalPath + "\t" + app.Pool + IisGaSavedFile.STAPP002;
                            foreach( IIsConfigNodeData node in app.ConfigData )
                            {
                                txt += IisGaSavedFile.SCF001 + node.ConfigType.ToString() + "\t" + node.IisSchemaPath + IisGaSavedFile.SCF002;
                                foreach( IIsConfigAttribute attr in node.Attributes )
                                {
                                    txt += attr.Name + "\t" + attr.Value + IisGaSavedFile.SA000;
                                }
                            }
                            txt += IisGaSavedFile.STAPPEND;
                            foreach( IIsSiteVirtualDirectory vd in app.VirtualDir )
                            {
                                txt += IisGaSavedFile.STAPPVD001 + vd.Name + "\t" + vd.Path + "\t" + vd.PhysicalPath + IisGaSavedFile.STAPPVD002;
                                foreach( IIsConfigNodeData node in vd.ConfigData )
                                {
                                    txt += IisGaSavedFile.SCF001 + node.ConfigType.ToString() + "\t" + node.IisSchemaPath + IisGaSavedFile.SCF002;
                                    foreach( IIsConfigAttribute attr in node.Attributes )
                                    {
                                        txt += attr.Name + "\t" + attr.Value + IisGaSavedFile.SA000;
                                    }
                                }
                                txt += IisGaSavedFile.STAPPVDEND001;
                                foreach( String vd_appl in vd.Locations.Keys )
                                {
                                    txt += IisGaSavedFile.STLOCAPVD001 + vd_appl + IisGaSavedFile.STLOCAPVD002;
                                    foreach( IIsConfigNodeData node in vd.Locations[ vd_appl ] )
                                    {
                                        txt += IisGaSavedFile.SCF001 + node.ConfigType.ToString() + "\t" + node.IisSchemaPath + IisGaSavedFile.SCF002;
                                        foreach( IIsConfigAttribute attr in node.Attributes )
                                        {
                                            txt += attr.Name + "\t" + attr.Value + IisGaSavedFile.SA000;
                                        }
                                    }
                                }
                                txt += IisGaSavedFile.STAPPVDEND002;
                            }

                            txt += IisGaSavedFile.STAPPLOCST001;
                            foreach( String loc_app in app.Locations.Keys )
                            {
                                txt += IisGaSavedFile.APPLOCST001 + loc_app + IisGaSavedFile.APPLOCST002;
                                foreach( IIsConfigNodeData node in app.Locations[ loc_app ] )
                                {
                                    txt += IisGaSavedFile.SCF001 + node.ConfigType.ToString() + "\t" + node.IisSchemaPath + IisGaSavedFile.SCF002;
                                    foreach( IIsConfigAttribute attr in node.Attributes )
                                    {
                                        txt += attr.Name + "\t" + attr.Value + IisGaSavedFile.SA000;
                                    }
                                }
                            }
                            txt += IisGaSavedFile.STAPPLOCST002;
                        }


                        txt += IisGaSavedFile.STAPPSEND001;

                        // Each site's string goes out with one WriteLine followed by the site
                        // delimiter, and the stream is flushed after every site.
                        sw.WriteLine( txt );
                        sw.WriteLine( IisGaSavedFile.DELIMITER_SITES );
                        sw.Flush();
                    }

                    // Pools sit between two DELIMITER_POOLS lines, one line per pool with name,
                    // status, runtime version, pipeline mode and identity, then its nodes.
                    sw.WriteLine( IisGaSavedFile.DELIMITER_POOLS );
                    foreach( IIsConfigPool pool in this.Pools )
                    {
                        txt = IisGaSavedFile.CFGPOOL001 + pool.PoolName + "\t" + pool.Status.ToString() + "\t" + pool.VerAspNet + "\t" + pool.ManagedPipeline + "\t" + pool.Identity + IisGaSavedFile.CFGPOOL002;
                        foreach( IIsConfigNodeData node in pool.ConfigData )
                        {
                            txt += IisGaSavedFile.SCF001 + node.ConfigType.ToString() + "\t" + node.IisSchemaPath + IisGaSavedFile.SCF002;
                            foreach( IIsConfigAttribute attr in node.Attributes )
                            {
                                txt += attr.Name + "\t" + attr.Value + IisGaSavedFile.SA000;
                            }
                        }
                        sw.WriteLine( txt );
                    }
                    sw.Flush();

                    sw.WriteLine( IisGaSavedFile.DELIMITER_POOLS );

                    // The five raw XML blocks follow, each wrapped in its own delimiter before and
                    // after; an empty field still writes its two delimiters around an empty line.
                    sw.WriteLine( IisGaSavedFile.DELIMITER_POOLS_DEFAULT_TEXT );
                    sw.WriteLine( this.DefaultAppPoolsText );
                    sw.WriteLine( IisGaSavedFile.DELIMITER_POOLS_DEFAULT_TEXT );

                    sw.WriteLine( IisGaSavedFile.DELIMITER_SITES_DEFAULT_TEXT );
                    sw.WriteLine( this.DefaultSitesText );
                    sw.WriteLine( IisGaSavedFile.DELIMITER_SITES_DEFAULT_TEXT );

                    sw.WriteLine( IisGaSavedFile.DELIMITER_APPS_DEFAULT_TEXT );
                    sw.WriteLine( this.DefaultApplicationsText );
                    sw.WriteLine( IisGaSavedFile.DELIMITER_APPS_DEFAULT_TEXT );

                    sw.WriteLine( IisGaSavedFile.DELIMITER_VDIRS_DEFAULT_TEXT );
                    sw.WriteLine( this.DefaultVirtDirText );
                    sw.WriteLine( IisGaSavedFile.DELIMITER_VDIRS_DEFAULT_TEXT );

                    sw.WriteLine( IisGaSavedFile.DELIMITER_WEB_IIS_HOST_TEXT );
                    sw.WriteLine( this.DefaultSystemWebServerText );
                    sw.WriteLine( IisGaSavedFile.DELIMITER_WEB_IIS_HOST_TEXT );

                    sw.Flush();
                    sw.Close();
                }
                // Success is recorded in SRO and returned as true.
                sro.State               = StateResultConst.OK;
                sro.Message             = "Data saved to : " + path_to_file;
                lock( this._lock_sro ) { this.SRO.Add( sro ); }
                ret_val                 = true;
            }
            catch( Exception exc )
            {
                // Any exception, from opening the file to the last write, records Error with the
                // exception and returns false.
                sro.State               = StateResultConst.Error;
                sro.Message             = "Data not saved to : " + path_to_file;
                sro.Result              = exc;
                sro.TypeResult          = exc.GetType();
                lock( this._lock_sro )  { this.SRO.Add( sro ); }
                ret_val                 = false;
            }
            return ret_val;
        }

        #endregion
    }
}
