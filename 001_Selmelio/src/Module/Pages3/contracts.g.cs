using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Collections;

namespace Selmelio.Module.Pages3
{
    public static class RESOURCES
    {
        public const string map_json = "/functions/modules/pages3/map.json";
        public const string content_content_js = "/functions/modules/pages3/content/content.js";
        public const string content_plugins_accordion_js = "/functions/modules/pages3/content/plugins/accordion.js";
        public const string content_plugins_action_button_js = "/functions/modules/pages3/content/plugins/action-button.js";
        public const string content_plugins_data_table_js = "/functions/modules/pages3/content/plugins/data-table.js";
        public const string content_plugins_div_js = "/functions/modules/pages3/content/plugins/div.js";
        public const string content_plugins_field_js = "/functions/modules/pages3/content/plugins/field.js";
        public const string content_plugins_form_js = "/functions/modules/pages3/content/plugins/form.js";
        public const string content_plugins_h_js = "/functions/modules/pages3/content/plugins/h.js";
        public const string Datastores_container_categories_label_json = "/functions/modules/pages3/datastores/container-categories-label.json";
        public const string Datastores_container_library_label_json = "/functions/modules/pages3/datastores/container-library-label.json";
        public const string Datastores_container_library_nested_container_label_json = "/functions/modules/pages3/datastores/container-library-nested-container-label.json";
        public const string Datastores_containercategory_xref_label_json = "/functions/modules/pages3/datastores/containercategory-xref-label.json";
        public const string Datastores_custom_css_label_json = "/functions/modules/pages3/datastores/custom-css-label.json";
        public const string Datastores_page_layout_category_label_json = "/functions/modules/pages3/datastores/page-layout-category-label.json";
        public const string Datastores_page_layout_category_xref_label_json = "/functions/modules/pages3/datastores/page-layout-category-xref-label.json";
        public const string Datastores_page_layout_library_label_json = "/functions/modules/pages3/datastores/page-layout-library-label.json";
        public const string Datastores_pages_301s_label_json = "/functions/modules/pages3/datastores/pages-301s-label.json";
        public const string Datastores_pages_section_label_json = "/functions/modules/pages3/datastores/pages-section-label.json";
        public const string Datastores_pages_section_styles_label_json = "/functions/modules/pages3/datastores/pages-section-styles-label.json";
        public const string Datastores_pages_templates_label_json = "/functions/modules/pages3/datastores/pages-templates-label.json";
        public const string Datastores_pages3_label_json = "/functions/modules/pages3/datastores/pages3-label.json";
        public const string Datastores_pages3_settings_label_json = "/functions/modules/pages3/datastores/pages3-settings-label.json";
        public const string Datastores_site_font_styles_label_json = "/functions/modules/pages3/datastores/site-font-styles-label.json";
        public const string factories_button_factory_js = "/functions/modules/pages3/factories/button-factory.js";
        public const string factories_help_button_factory_js = "/functions/modules/pages3/factories/help-button-factory.js";
        public const string factories_help_button_factory_scss = "/functions/modules/pages3/factories/help-button-factory.scss";
        public const string factories_icon_factory_js = "/functions/modules/pages3/factories/icon-factory.js";
        public const string factories_table_factory_js = "/functions/modules/pages3/factories/table-factory.js";
        public const string fields_contact_form_plugin_js = "/functions/modules/pages3/fields/contact-form-plugin.js";
        public const string fields_do_input_scss = "/functions/modules/pages3/fields/do-input.scss";
        public const string fields_table_selection_table_selection_js = "/functions/modules/pages3/fields/table-selection/table-selection.js";
        public const string fields_table_selection_table_selection_scss = "/functions/modules/pages3/fields/table-selection/table-selection.scss";
        public const string google_maps_places_google_maps_places_autocomplete_field_css = "/functions/modules/pages3/google-maps-places/google-maps-places-autocomplete-field.css";
        public const string google_maps_places_google_maps_places_autocomplete_field_js = "/functions/modules/pages3/google-maps-places/google-maps-places-autocomplete-field.js";
        public const string google_maps_places_google_maps_places_autocomplete_field_scss = "/functions/modules/pages3/google-maps-places/google-maps-places-autocomplete-field.scss";
        public const string google_maps_places_google_maps_places_form_plugin_js = "/functions/modules/pages3/google-maps-places/google-maps-places-form-plugin.js";
        public const string Icons_default_jpg = "/functions/modules/pages3/icons/default.jpg";
        public const string js_address_functions_js = "/functions/modules/pages3/js/address.functions.js";
        public const string js_api_manager_js = "/functions/modules/pages3/js/api-manager.js";
        public const string js_autolinker_min_js = "/functions/modules/pages3/js/autolinker.min.js";
        public const string js_downloader_js = "/functions/modules/pages3/js/downloader.js";
        public const string js_fields_api_js = "/functions/modules/pages3/js/fields-api.js";
        public const string js_html2canvas_min_js = "/functions/modules/pages3/js/html2canvas.min.js";
        public const string js_jquery_2_2_1_js = "/functions/modules/pages3/js/jquery-2.2.1.js";
        public const string js_jquery_3_6_4_js = "/functions/modules/pages3/js/jquery-3.6.4.js";
        public const string js_jquery_abstracts_js = "/functions/modules/pages3/js/jquery-abstracts.js";
        public const string js_jquery_ui_js = "/functions/modules/pages3/js/jquery-ui.js";
        public const string js_jquery_address_1_5_js = "/functions/modules/pages3/js/jquery.address-1.5.js";
        public const string js_jquery_fileupload_js = "/functions/modules/pages3/js/jquery.fileupload.js";
        public const string js_jquery_mask_js = "/functions/modules/pages3/js/jquery.mask.js";
        public const string js_loader_manager_js = "/functions/modules/pages3/js/loader-manager.js";
        public const string js_localStorageAPI_js = "/functions/modules/pages3/js/localstorageapi.js";
        public const string js_moment_js = "/functions/modules/pages3/js/moment.js";
        public const string js_page_controller_js = "/functions/modules/pages3/js/page-controller.js";
        public const string js_paging_js = "/functions/modules/pages3/js/paging.js";
        public const string js_scriptInstaller_js = "/functions/modules/pages3/js/scriptinstaller.js";
        public const string js_serializable_api_js = "/functions/modules/pages3/js/serializable-api.js";
        public const string js_tabs_js = "/functions/modules/pages3/js/tabs.js";
        public const string js_touch_js = "/functions/modules/pages3/js/touch.js";
        public const string js_upload_functions_js = "/functions/modules/pages3/js/upload.functions.js";
        public const string js_utils_js = "/functions/modules/pages3/js/utils.js";
        public const string js_WindowSizeAPI_js = "/functions/modules/pages3/js/windowsizeapi.js";
        public const string modelviews_js_app_js = "/functions/modules/pages3/modelviews/js/app.js";
        public const string modelviews_js_appSerializable_js = "/functions/modules/pages3/modelviews/js/appserializable.js";
        public const string modelviews_js_appTable_js = "/functions/modules/pages3/modelviews/js/apptable.js";
        public const string modelviews_js_appToggle_js = "/functions/modules/pages3/modelviews/js/apptoggle.js";
        public const string modelviews_js_appWidgets_js = "/functions/modules/pages3/modelviews/js/appwidgets.js";
        public const string modelviews_sass_view_scss = "/functions/modules/pages3/modelviews/sass/view.scss";
        public const string panels_panels_js = "/functions/modules/pages3/panels/panels.js";
        public const string panels_panels_scss = "/functions/modules/pages3/panels/panels.scss";
        public const string phoneinput_css_intltelinput_css = "/functions/modules/pages3/phoneinput/css/intltelinput.css";
        public const string phoneinput_img_flags_png = "/functions/modules/pages3/phoneinput/img/flags.png";
        public const string phoneinput_img_flags2x_png = "/functions/modules/pages3/phoneinput/img/flags2x.png";
        public const string phoneinput_js_intltelinput_jquery_js = "/functions/modules/pages3/phoneinput/js/intltelinput-jquery.js";
        public const string phoneinput_js_utils_js_txt = "/functions/modules/pages3/phoneinput/js/utils.js.txt";
        public const string plugins_calendar_fullcalendar_js = "/functions/modules/pages3/plugins/calendar/fullcalendar.js";
        public const string plugins_calendar_fullcalendar_scss = "/functions/modules/pages3/plugins/calendar/fullcalendar.scss";
        public const string plugins_datatables_datatables_min_js = "/functions/modules/pages3/plugins/datatables/datatables.min.js";
        public const string plugins_datatables_datatables_min_scss = "/functions/modules/pages3/plugins/datatables/datatables.min.scss";
        public const string plugins_datatables_images_sort_asc_png = "/functions/modules/pages3/plugins/datatables/images/sort_asc.png";
        public const string plugins_datatables_images_sort_asc_disabled_png = "/functions/modules/pages3/plugins/datatables/images/sort_asc_disabled.png";
        public const string plugins_datatables_images_sort_both_png = "/functions/modules/pages3/plugins/datatables/images/sort_both.png";
        public const string plugins_datatables_images_sort_desc_png = "/functions/modules/pages3/plugins/datatables/images/sort_desc.png";
        public const string plugins_datatables_images_sort_desc_disabled_png = "/functions/modules/pages3/plugins/datatables/images/sort_desc_disabled.png";
        public const string plugins_fullcalendar_v615_index_global_js = "/functions/modules/pages3/plugins/fullcalendar/v615/index.global.js";
        public const string plugins_fullcalendar_v615_index_global_min_js = "/functions/modules/pages3/plugins/fullcalendar/v615/index.global.min.js";
        public const string plugins_videojs_v8_videojs_js = "/functions/modules/pages3/plugins/videojs/v8/videojs.js";
        public const string plugins_videojs_v8_videojs_scss = "/functions/modules/pages3/plugins/videojs/v8/videojs.scss";
        public const string responses_click_js = "/functions/modules/pages3/responses/click.js";
        public const string responses_download_js = "/functions/modules/pages3/responses/download.js";
        public const string responses_download_iframe_html = "/functions/modules/pages3/responses/download/iframe.html";
        public const string responses_download_iframe_js = "/functions/modules/pages3/responses/download/iframe.js";
        public const string responses_insert_html_js = "/functions/modules/pages3/responses/insert-html.js";
        public const string responses_listen_for_click_js = "/functions/modules/pages3/responses/listen-for-click.js";
        public const string responses_modal_js = "/functions/modules/pages3/responses/modal.js";
        public const string responses_modify_element_js = "/functions/modules/pages3/responses/modify-element.js";
        public const string responses_panel_js = "/functions/modules/pages3/responses/panel.js";
        public const string responses_redirect_js = "/functions/modules/pages3/responses/redirect.js";
        public const string responses_remove_dom_js = "/functions/modules/pages3/responses/remove-dom.js";
        public const string responses_responses_js = "/functions/modules/pages3/responses/responses.js";
        public const string responses_set_html_js = "/functions/modules/pages3/responses/set-html.js";
        public const string responses_set_location_hash_js = "/functions/modules/pages3/responses/set-location-hash.js";
        public const string responses_toast_js = "/functions/modules/pages3/responses/toast.js";
        public const string Sass_form_elements_scss = "/functions/modules/pages3/sass/form-elements.scss";
        public const string Sass_foundation_scss = "/functions/modules/pages3/sass/foundation.scss";
        public const string Sass_minimum_foundation_scss = "/functions/modules/pages3/sass/minimum-foundation.scss";
        public const string Sass_variables_only_foundation_scss = "/functions/modules/pages3/sass/variables-only-foundation.scss";
        public const string Sections_css_detachable_container_scss = "/functions/modules/pages3/sections/css/detachable-container.scss";
        public const string Sections_css_image_lazy_loader_scss = "/functions/modules/pages3/sections/css/image-lazy-loader.scss";
        public const string Sections_css_image_loading_gif = "/functions/modules/pages3/sections/css/image-loading.gif";
        public const string Sections_css_paging_scss = "/functions/modules/pages3/sections/css/paging.scss";
        public const string Sections_css__modal_scss = "/functions/modules/pages3/sections/css/_modal.scss";
        public const string Sections_css__tabs_scss = "/functions/modules/pages3/sections/css/_tabs.scss";
        public const string Sections_four_zero_four_container_html = "/functions/modules/pages3/sections/four-zero-four/container.html";
        public const string Sections_four_zero_four_four_zero_four_scss = "/functions/modules/pages3/sections/four-zero-four/four-zero-four.scss";
        public const string Sections_four_zero_four_section_json = "/functions/modules/pages3/sections/four-zero-four/section.json";
        public const string Sections_js_detachableContainer_js = "/functions/modules/pages3/sections/js/detachablecontainer.js";
        public const string Sections_js_imageLazyLoader_js = "/functions/modules/pages3/sections/js/imagelazyloader.js";
        public const string Sections_js_jquery_appear_js = "/functions/modules/pages3/sections/js/jquery.appear.js";
        public const string Sections_js_jquery_izimodal_js = "/functions/modules/pages3/sections/js/jquery.izimodal.js";
        public const string Sections_js_lazyload_js = "/functions/modules/pages3/sections/js/lazyload.js";
        public const string Sections_js_modal2_js = "/functions/modules/pages3/sections/js/modal2.js";
        public const string Sections_js_page_section_js = "/functions/modules/pages3/sections/js/page-section.js";
        public const string Templates_index_webview_html = "/functions/modules/pages3/templates/index.webview.html";
        public const string Templates_searcher_tile_html = "/functions/modules/pages3/templates/searcher-tile.html";
        public const string toast_toast_js = "/functions/modules/pages3/toast/toast.js";
        public const string toast_toast_scss = "/functions/modules/pages3/toast/toast.scss";
        public const string www_style_json = "/functions/modules/pages3/www/style.json";
    }
    //iItem
    public interface iItem : Selmelio.Sitepages.CMS.iOfItem, Selmelio.Sitepages.CMS.iItem
    {
        API API {get;}
    }
}

namespace Selmelio.Module.Pages3.Content
{
    public enum ButtonTypes
    {
        Standard = 0,
        Link = 1,
        Hidden = 2,
        Custom = 3,
    }
    public enum FilterTypes
    {
        Select = 0,
        Text = 1,
        Custom = 2,
    }
}

namespace Selmelio.Module.Pages3.Views.PageSectionView
{
    //iView
    public interface iView : Selmelio.Sitepages.CMS.iWebsiteSection, Selmelio.Sitepages.CMS.iWebsiteHooks
    {
        string Base {get;}
        ViewActions Actions {get;}
    
        Dictionary<string, string> TemplatesGetter();
    }
}

namespace Selmelio.Module.Reporting.Dynamic
{
    public enum Operators
    {
        None = 0,
        Equals = 1,
        Contains = 2,
        GreaterThan = 3,
        LessThan = 4,
        GreaterThanOrEquals = 5,
        LessThanOrEquals = 6,
    }
}

namespace Selmelio.Module.SMSServer.ObjectModel
{
    /// <summary>
    /// The client side action names that
    /// are used to trigger the module
	/// </summary>
    public static class Actions
	{
	    public const string SendMessage = "sms-server-send-message";
	    public const string SendMessages = "sms-server-send-messages";
	}
	
    public static class Settings
    {
        public const string Server = "https://console.sms-gateway.example";
    }
    //iSMS
    public interface iSMS
    {
        string SMSNumber {get;}
        string Body {get;}
    }
    
    //iSMSMessage
    public interface iSMSMessage : iSMS
    {
        Record Data {get;}
        int Id {get;}
        string Spid {get;}
        bool IsUnread {get; set;}
        DateTime Date {get;}
        string Name {get;}
    }
    
}

namespace Selmelio.Module.Search
{
    public static class RESOURCES
    {
        public const string map_json = "/functions/modules/search/map.json";
        public const string Datastores_search_settings_label_json = "/functions/modules/search/datastores/search-settings-label.json";
        public const string Datastores_tags_label_json = "/functions/modules/search/datastores/tags-label.json";
        public const string Datastores_tags_xrefs_label_json = "/functions/modules/search/datastores/tags-xrefs-label.json";
        public const string Sections_js_searcherapi_js = "/functions/modules/search/sections/js/searcherapi.js";
        public const string Sections_keyword_container_html = "/functions/modules/search/sections/keyword/container.html";
        public const string Sections_keyword_keyword_js = "/functions/modules/search/sections/keyword/keyword.js";
        public const string Sections_search_bar_container_html = "/functions/modules/search/sections/search-bar/container.html";
        public const string Sections_search_bar_search_bar_scss = "/functions/modules/search/sections/search-bar/search-bar.scss";
        public const string Sections_search_bar_searchBar_js = "/functions/modules/search/sections/search-bar/searchbar.js";
        public const string Sections_search_bar_section_json = "/functions/modules/search/sections/search-bar/section.json";
        public const string Sections_search_public_container_html = "/functions/modules/search/sections/search-public/container.html";
        public const string Sections_search_public_search_public_scss = "/functions/modules/search/sections/search-public/search-public.scss";
        public const string Sections_search_public_section_json = "/functions/modules/search/sections/search-public/section.json";
        public const string Sections_searcher_page_container_html = "/functions/modules/search/sections/searcher-page/container.html";
        public const string Sections_searcher_page_searcher_page_js = "/functions/modules/search/sections/searcher-page/searcher-page.js";
        public const string Sections_searcher_page_searcher_page_scss = "/functions/modules/search/sections/searcher-page/searcher-page.scss";
        public const string Sections_searcher_page_section_json = "/functions/modules/search/sections/searcher-page/section.json";
        public const string Sections_searcher_page_sidebar_container_html = "/functions/modules/search/sections/searcher-page-sidebar/container.html";
        public const string Sections_searcher_page_sidebar_searcher_page_sidebar_api_js = "/functions/modules/search/sections/searcher-page-sidebar/searcher-page-sidebar-api.js";
        public const string Sections_searcher_page_sidebar_searcher_page_sidebar_scss = "/functions/modules/search/sections/searcher-page-sidebar/searcher-page-sidebar.scss";
        public const string Sections_tag_container_html = "/functions/modules/search/sections/tag/container.html";
        public const string Sections_tag_item_html = "/functions/modules/search/sections/tag/item.html";
        public const string Sections_tag_section_json = "/functions/modules/search/sections/tag/section.json";
        public const string Sections_tag_tags_js = "/functions/modules/search/sections/tag/tags.js";
        public const string Sections_tag_tags_scss = "/functions/modules/search/sections/tag/tags.scss";
        public const string www_css_style_css = "/functions/modules/search/www/css/style.css";
        public const string www_css_style_css_map = "/functions/modules/search/www/css/style.css.map";
        public const string www_sass_mixins_scss = "/functions/modules/search/www/sass/mixins.scss";
    }
    //iSearcherFilter
    public interface iSearcherFilter<T> where T : Selmelio.Sitepages.CMS.OfItem
    {
        bool Filter(List<SearcherCacheItem<T>> items, string[] values);
    
        FilterSerialized ToSerializable(SearcherCacheItem<T>[] items);
    }
    
    //iSearcherSorter
    public interface iSearcherSorter<T> where T : Selmelio.Sitepages.CMS.OfItem
    {
        SearcherCacheItem<T>[] Sort(SearcherCacheItem<T>[] items);
    
        SorterSerialized ToSerializable(SearcherCacheItem<T>[] items);
    }
    
}

namespace Selmelio.Module.TinyMce
{
    public static class RESOURCES
    {
        public const string map_json = "/functions/modules/tinymce/map.json";
        public const string Css_window_css = "/functions/modules/tinymce/css/window.css";
        public const string Css_window_css_map = "/functions/modules/tinymce/css/window.css.map";
        public const string Js_tinymce_js = "/functions/modules/tinymce/js/tinymce.js";
        public const string Js_window_jsxx = "/functions/modules/tinymce/js/window.jsxx";
        public const string Sass_tinymce_window_scss = "/functions/modules/tinymce/sass/tinymce-window.scss";
        public const string skins_lightgray_content_inline_min_css = "/functions/modules/tinymce/skins/lightgray/content.inline.min.css";
        public const string skins_lightgray_content_min_css = "/functions/modules/tinymce/skins/lightgray/content.min.css";
        public const string skins_lightgray_content_mobile_min_css = "/functions/modules/tinymce/skins/lightgray/content.mobile.min.css";
        public const string skins_lightgray_skin_ie7_min_css = "/functions/modules/tinymce/skins/lightgray/skin.ie7.min.css";
        public const string skins_lightgray_skin_min_css = "/functions/modules/tinymce/skins/lightgray/skin.min.css";
        public const string skins_lightgray_skin_min_css_map = "/functions/modules/tinymce/skins/lightgray/skin.min.css.map";
        public const string skins_lightgray_skin_mobile_min_css = "/functions/modules/tinymce/skins/lightgray/skin.mobile.min.css";
        public const string skins_lightgray_skin_mobile_min_css_map = "/functions/modules/tinymce/skins/lightgray/skin.mobile.min.css.map";
        public const string skins_lightgray_fonts_tinymce_mobile_woff = "/functions/modules/tinymce/skins/lightgray/fonts/tinymce-mobile.woff";
        public const string skins_lightgray_fonts_tinymce_small_eot = "/functions/modules/tinymce/skins/lightgray/fonts/tinymce-small.eot";
        public const string skins_lightgray_fonts_tinymce_small_svg = "/functions/modules/tinymce/skins/lightgray/fonts/tinymce-small.svg";
        public const string skins_lightgray_fonts_tinymce_small_ttf = "/functions/modules/tinymce/skins/lightgray/fonts/tinymce-small.ttf";
        public const string skins_lightgray_fonts_tinymce_small_woff = "/functions/modules/tinymce/skins/lightgray/fonts/tinymce-small.woff";
        public const string skins_lightgray_fonts_tinymce_eot = "/functions/modules/tinymce/skins/lightgray/fonts/tinymce.eot";
        public const string skins_lightgray_fonts_tinymce_svg = "/functions/modules/tinymce/skins/lightgray/fonts/tinymce.svg";
        public const string skins_lightgray_fonts_tinymce_ttf = "/functions/modules/tinymce/skins/lightgray/fonts/tinymce.ttf";
        public const string skins_lightgray_fonts_tinymce_woff = "/functions/modules/tinymce/skins/lightgray/fonts/tinymce.woff";
        public const string skins_lightgray_img_anchor_gif = "/functions/modules/tinymce/skins/lightgray/img/anchor.gif";
        public const string skins_lightgray_img_loader_gif = "/functions/modules/tinymce/skins/lightgray/img/loader.gif";
        public const string skins_lightgray_img_object_gif = "/functions/modules/tinymce/skins/lightgray/img/object.gif";
        public const string skins_lightgray_img_trans_gif = "/functions/modules/tinymce/skins/lightgray/img/trans.gif";
        public const string Templates_editor_css = "/functions/modules/tinymce/templates/editor.css";
        public const string Templates_window_index_html = "/functions/modules/tinymce/templates/window.index.html";
        public const string WebConfig_rule_json = "/functions/modules/tinymce/webconfig/rule.json";
    }
}

namespace Selmelio.Module.WebConfig
{
    public static class RESOURCES
    {
        public const string map_json = "/functions/modules/webconfig/map.json";
        public const string Model_redirecttodefaultdomain_json = "/functions/modules/webconfig/model/redirecttodefaultdomain.json";
        public const string Model_redirecttohttps_json = "/functions/modules/webconfig/model/redirecttohttps.json";
        public const string Model_webconfig_json = "/functions/modules/webconfig/model/webconfig.json";
        public const string Model_webconfig2_json = "/functions/modules/webconfig/model/webconfig2.json";
    }
}

namespace Selmelio.Sitepages.CMS
{
    public enum Color
    {
        None = -1,
        Black = 0,
        White = 1,
        Blue = 2,
        Green = 3,
        Indigo = 4,
        Orange = 5,
        Pink = 6,
        Purple = 7,
        Red = 8,
        Yellow = 9,
        Gray = 10,
        MediumGreen = 26,
        LightGreen = 11,
        LightCyan = 12,
        LightBlue = 13,
        LightPurple = 14,
        LightGray = 15,
        LightYellow = 16,
        LightRose = 17,
        LightRed = 18,
        LightPink = 19,
        MediumGray = 20,
        Rose = 21,
        DarkGray = 22,
        Brown = 23,
        Lime = 24,
        Teal = 25,
    }
    public enum DatastoreCallBackTypes
    {
        Create = 0,
        Delete = 1,
        NewInstances = 2,
        NewInstance = 3,
        RemovedInstance = 4,
        ItemStatus = 5,
        Refreshed = 6,
        ListOrderUpdated = 7,
    }
    //DatastoreExtensions
    public static class DatastoreExtensions
    {
        public const string ForItemPagesKey = "librarysections";
        public const string ForBasePageKey = "basepagelibrarysections";
        public const string BaseSlugKey = "baseslug";
    }
    //ISyncableItem
    public interface ISyncableItem
    {
        string SourceId();
    }
    
    
    public static class Libs
    {
        // Legacy Support
        public const string cms_v2_contextmenu = "cms-v2-contextmenu";
        public const string micron = "micron";
    
        // Active
        public const string jquery_tinymce_4_4 = "jquery-tinymce-4.4";
        public const string meta_standard = "meta-standard";
        public const string jquery_wow = "jquery-wow";
        public const string jquery_transit = "jquery-transit";
        public const string jquery_menu_mobile_2 = "jquery-menu-mobile-2";
        public const string jquery_isotope_3 = "jquery-isotope-3";
        public const string jquery_loader_simple = "jquery-loader-simple";
        public const string jquery_ie8warning = "jquery-ie8warning";
        public const string jquery_util_3 = "jquery-util-3";
        public const string jquery_util_2 = "jquery-util-2";
        public const string jquery_ui_1121 = "jquery-ui-1121";
        public const string jquery_ui_1114 = "jquery-ui-1114";
        public const string jquery_touchswipe = "jquery-touchswipe";
        public const string jquery_themes = "jquery-themes";
        public const string jquery_tagsinput = "jquery-tagsinput";
        public const string jquery_storage = "jquery-storage";
        public const string jquery_slick = "jquery-slick";
        public const string jquery_scrollto_2_1_1 = "jquery-scrollto-2.1.1";
        public const string jquery_parallax = "jquery-parallax";
        public const string jquery_jqcloud = "jquery-jqcloud";
        public const string jquery_imagesloaded_4 = "jquery-imagesloaded-4";
        public const string jquery_fileupload_9_22 = "jquery-fileupload-9.22";
        public const string jquery_fastclick = "jquery-fastclick";
        public const string jquery_endless_scroll = "jquery-endless-scroll";
        public const string jquery_contentscaler = "jquery-contentscaler";
        public const string jquery_cookie = "jquery-cookie";
        public const string jquery321 = "jquery321";
        public const string jquery221 = "jquery221";
        public const string font_awesome_4_7 = "font.awesome.4.7";
        public const string animate_css = "animate.css";
    }
    //MediaQuerySizes
    public enum MediaQuerySizes
    {
        Default = 0,
        Small = 1,
        Medium = 2,
        Large = 3,
    }
    
    //ModelCollection
    public interface ModelCollection
    {
        void Refresh();
        void Subscribe(Action action);
    }
    public enum SortOptions
    {
        ListOrder = 0,
        Alphabetically = 1,
    }
    //TimeUnit
    public interface TimeUnit
    {
        TimeUnitTypes Value {get;}
        string Name {get;}
    
        DateTime NextDate(DateTime date);
    
        DateTime PreviousDate(DateTime date);
    
        List<DateTime> ToSchedule(DateTime startingDate, int numberOfDates);
    }
    public enum TimeUnitTypes
    {
        None = 0,
        Daily = 1,
        DailyExcludingWeekends = 2,
        Weekly = 7,
        BiWeekly = 14,
        SemiMonthly = 15,
        Monthly = 30,
        SemiAnually = 182,
        Anually = 365,
    }
    public enum WebsiteRequestStatuses
    {
        OK = 0,
        ERROR = 1,
        MESSAGE = 2,
        INPUT = 3,
        ACCOUNT_REQUIRED = 4,
    }
    //iAPI
    public interface iAPI
    {
        iWebsite Application {get;}
    }
    //iAttributeHook
    public interface iAttributeHook
    {
        iWebsite WEBSITE {get;}
        string Action {get;}
    }
    //iCMSSliderSectionItem
    public interface iCMSSliderSectionItem : iDictable
    {
        string Type {get;}
    }
    //iContact
    public interface iContact
    {
        string FirstName {get;}
        string LastName {get;}
        string Email {get;}
    }
    //iEditorTabList
    public interface iEditorTabList : iDictable
    {
        bool IsClickable {get; set;}
        bool IsDeletable {get; set;}
        bool IsCreatable {get; set;}
    
        DICT ToEditorDict();
    
        void AddFields(string fieldNames);
    }
    
    //iHeaders
    public interface iHeaders : iHtmlHeaders
    {
        HtmlElements.Script AddJS(string fURL);
        HtmlElements.Script AddJS(string url, bool isAsync);
    
        HtmlElements.Script AddJS(string fModule, string fFilename);
    
        HtmlElements.Script AddJavascriptResource(string path);
    
        bool IsUsingCompiled {get;}
    }
    //iHookEmitters
    public interface iHookEmitters
    {
        ConcurrentDictionary<string, HookEmitterAttribute> All {get;}
        void Declare(string hook, Type type);
    
        bool IsValid(Hook hook);
    }
    
    //iHooksController
    public interface iHooksController
    {
        ConcurrentDictionary<string, Hook> Hooks {get;}
        bool IsAdded {get; set;}
    }
    //iHtmlHeaders
    public interface iHtmlHeaders
    {
        iWebsite WEBSITE {get;}
        HtmlHeadersMetaTags MetaTags {get;}
        HtmlHeadersCss Stylesheets {get;}
        HtmlHeadersJavascripts Javascripts {get;}
        Dictionary<string, HtmlElements.iHtmlElement> Html {get;}
    
        string ToHtml(string title, string slug);
    }
    
    //iItemsCategory
    public interface iItemsCategory<T> where T : class, iItem
    {
        T Get(int id);
        IEnumerable<T> All {get;}
        void Delete(int id);
        void SetListOrder(T item, T before);
    }
    //iItems
    public interface iItems<T> : ModelCollection where T : class, iItem
    {
        bool SortHandler(T item, T before);
    }
    
    //iOfItems
    public interface iOfItems : ModelCollection
    {
        void OnDelete(int id);
    
        Selmelio.Database.Collections.OfItem Create(Dictionary<string, string> values);
    
        bool Get(int id, out Selmelio.Database.Collections.OfItem item);
    
        void Sync(DatastoreItem[] itemsToAdd, DatastoreItem[] itemsToRemove);
    
        void OnUpdate(int id);
    
        /// <summary>
        /// Serializes items into a flat model or other format for
        /// actions in the CMS Editor
        /// </summary>
        /// <param name="editor">CMS Editor (Sent by API)</param>
        void OnEdit(Selmelio.Module.SolriVan.Editor editor);
        Datastore Datastore { get; }
    }
    //iOfItemsCategory
    public interface iOfItemsCategory
    {
        void Invalidate();
    }
    //iOfItemsCategoryExportable
    public interface iOfItemsCategoryExportable
    {
        void Import(List<ExportedItem> items);
        List<ExportedItem> Export();
    }
    //iOfItemsXrefs
    public interface iOfItemsXrefs<T1, T2, TItem> : iOfItems<TItem> where T1 : OfItem where T2 : OfItem where TItem : OfItemXref<T1, T2>
    {
        string Item1Key {get;}
        string Item2Key {get;}
    
        IEnumerable<TItem> AllFor(T1 item);
        IEnumerable<TItem> AllFor(T2 item);
    
        TItem Add(T1 item1, T2 item2);
        TItem Add(T2 item2, T1 item1);
    
        void Remove(T1 item1, T2 item2);
    
        void Remove(T2 item2, T1 item1);
    
        void Remove(T1 item1, T2[] item2s);
    
        void Remove(T2 item2, T1[] item1s);
    
        ConcurrentDictionary<int, T1> Join(T2 forItem, OfItems<T1> master);
        ConcurrentDictionary<int, T2> Join(T1 forItem, OfItems<T2> master);
    }
}
