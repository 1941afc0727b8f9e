// Stand-in for the PDF converter driver DLL (cdintf300.dll) and for the user32.dll calls of
// CDIntfControl.EventMonitor; the Makefile links libuser32.so to this same library. It is not the
// driver: printers live in this process, print jobs are drawn with cairo, and PDF documents are
// handed to qpdf (open, save, append, merge, encrypt) and poppler (text, rendering).
#include <cairo.h>
#include <cairo-pdf.h>
#include <poppler.h>
#include <poppler/cpp/poppler-document.h>
#include <poppler/cpp/poppler-page.h>
#include <poppler/cpp/poppler-page-renderer.h>
#include <qpdf/QPDF.hh>
#include <qpdf/QPDFWriter.hh>
#include <qpdf/QPDFPageDocumentHelper.hh>
#include <cstdio>
#include <jpeglib.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>
#include <mono/metadata/debug-helpers.h>
#include <cmath>
#include <cstring>
#include <fstream>
#include <functional>
#include <map>
#include <memory>
#include <regex>
#include <set>
#include <string>
#include <vector>

#define API extern "C" __attribute__((visibility("default")))

typedef std::string str;

static str lastError;

static int fail(const str& msg, int result = -1)
{
	lastError = msg;
	return result;
}

static int copyOut(char* buf, int len, const str& s)
{
	if (buf && len > 0)
		snprintf(buf, len, "%s", s.c_str());
	return s.size();
}

static str lower(const char* s)
{
	str r = s ? s : "";
	for (char& c : r)
		c = tolower((unsigned char)c);
	return r;
}

struct Config
{
	std::map<str, str> params;
	int image = 0, language = 0, hmargin = 0, vmargin = 0, paper = 9, orientation = 1, jpeg = 0, jpegLevel = 0, simPostscript = 0;
};

struct Watermark
{
	str text, font;
	int size, angle, color, x, y, above;
};

struct Printer
{
	str name, window;
	Config cfg;
	Watermark mark;
};

static std::map<str, Printer> printers;

static str param(Printer* p, const char* name)
{
	auto it = p->cfg.params.find(lower(name));
	return it == p->cfg.params.end() ? "" : it->second;
}

API Printer* DriverInit(const char* name)
{
	if (!name || !*name)
		return fail("No printer name was given", 0), nullptr;
	Printer& p = printers[lower(name)];
	p.name = name;
	return &p;
}

API Printer* PDFDriverInit(const char* name)
{
	return DriverInit(name);
}

API void DriverEnd(Printer*)
{
}

API void PDFDriverEnd(Printer*)
{
}

API int SetPrinterParamStr(Printer* p, const char* name, const char* value)
{
	if (!p || !name || !*name)
		return fail("No parameter name was given", 0);
	p->cfg.params[lower(name)] = value ? value : "";
	return 1;
}

API int GetPrinterParamStr(Printer* p, const char* name, char* buf, int len)
{
	return p ? copyOut(buf, len, param(p, name)) : 0;
}

API int SetPrinterParamInt(Printer* p, const char* name, int value)
{
	return SetPrinterParamStr(p, name, std::to_string(value).c_str());
}

API int GetPrinterParamInt(Printer* p, const char* name)
{
	return p ? atoi(param(p, name).c_str()) : 0;
}

#define PRINTER_VALUE(Get, Set, field) \
	API int Get(Printer* p) { return p ? p->cfg.field : 0; } \
	API int Set(Printer* p, int value) { if (p) p->cfg.field = value; return p != nullptr; }

PRINTER_VALUE(GetImageOptions, SetImageOptions, image)
PRINTER_VALUE(GetPrinterLanguage, SetPrinterLanguage, language)
PRINTER_VALUE(GetHorizontalMargin, SetHorizontalMargin, hmargin)
PRINTER_VALUE(GetVerticalMargin, SetVerticalMargin, vmargin)
PRINTER_VALUE(GetPaperSize, SetPaperSize, paper)
PRINTER_VALUE(GetOrientation, SetOrientation, orientation)
PRINTER_VALUE(GetJPEGCompression, SetJPEGCompression, jpeg)
PRINTER_VALUE(GetJPegLevel, SetJPegLevel, jpegLevel)

API void SetSimPostscript(Printer* p, int value)
{
	if (p)
		p->cfg.simPostscript = value;
}

API int SetDefaultConfig(Printer* p)
{
	if (p)
		p->cfg = Config();
	return p != nullptr;
}

static bool defaultSaved, hadDefault;
static str savedDefault;

API int SetDefaultPrinter(Printer* p)
{
	if (!p)
		return fail("No printer", 0);
	if (!defaultSaved)
	{
		const char* old = getenv("PRINTER");
		defaultSaved = true;
		hadDefault = old != nullptr;
		savedDefault = old ? old : "";
	}
	return setenv("PRINTER", p->name.c_str(), 1) == 0;
}

API int RestoreDefaultPrinter(Printer*)
{
	if (!defaultSaved)
		return fail("No default printer was replaced", 0);
	defaultSaved = false;
	return (hadDefault ? setenv("PRINTER", savedDefault.c_str(), 1) : unsetenv("PRINTER")) == 0;
}

API void GetLastErrorMsg(char* buf, int len)
{
	copyOut(buf, len, lastError);
}

API int EnablePrinter(Printer*, const char*, const char*)
{
	return fail("The printer cannot be enabled: this stand-in accepts no licence", 0);
}

API int SetLicenseKey(const char*, const char*)
{
	return fail("This stand-in accepts no licence key", 0);
}

// user32: message numbers, window class names and the window a printer sends its events to.

static std::map<str, unsigned> messages;
static std::map<str, intptr_t> windows;

API unsigned RegisterWindowMessage(const char* name)
{
	return messages.emplace(name, 0xC000 + messages.size()).first->second;
}

API int GetClassName(intptr_t hwnd, char* buf, int len)
{
	str name = "CDIntfWindow" + std::to_string(hwnd);
	windows[name] = hwnd;
	return copyOut(buf, len, name);
}

API int SendMessagesTo(Printer* p, const char* windowClass)
{
	if (!p)
		return 0;
	p->window = windowClass ? windowClass : "";
	return 1;
}

// The "Options" bit that turns event messages on, and the events: the type goes in the low 16 bits
// of wParam, the job id above them.
enum { broadcastMessages = 0x20 };
enum { startDocPre = 5, startPage = 6, endPage = 7, endDocPre = 8, endDocPost = 12, startDocPost = 13, enabledPre = 15 };

API int CaptureEvents(Printer* p, int capture)
{
	int options = GetPrinterParamInt(p, "Options");
	return SetPrinterParamInt(p, "Options", capture ? options | broadcastMessages : options & ~broadcastMessages);
}

// The print job: a cairo PDF surface of the printer's paper, with its watermark and events.

struct Job
{
	Printer* printer;
	cairo_surface_t* surface;
	cairo_t* cr;
	int id, page;
	double width, height, left, top;
};

static Job* running;
static int jobCount;

static void sendEvent(Job& job, int event)
{
	Printer* p = job.printer;
	if (!(GetPrinterParamInt(p, "Options") & broadcastMessages) || !windows.count(p->window))
		return;
	static MonoMethod* sendMessage;
	if (!sendMessage)
	{
		MonoImage* image = mono_image_loaded("System.Windows.Forms");
		MonoMethodDesc* desc = mono_method_desc_new("System.Windows.Forms.XplatUI:SendMessage(intptr,System.Windows.Forms.Msg,intptr,intptr)", true);
		sendMessage = image ? mono_method_desc_search_in_image(desc, image) : nullptr;
		mono_method_desc_free(desc);
		if (!sendMessage)
			return;
	}
	intptr_t hwnd = windows[p->window], wparam = ((intptr_t)job.id << 16) | event, lparam = (intptr_t)&job;
	int msg = RegisterWindowMessage("PDF Driver Event");
	void* args[] = { &hwnd, &msg, &wparam, &lparam };
	mono_runtime_invoke(sendMessage, nullptr, args, nullptr);
}

static void drawWatermark(Job& job)
{
	Watermark& m = job.printer->mark;
	if (m.text.empty())
		return;
	cairo_t* cr = job.cr;
	cairo_save(cr);
	cairo_select_font_face(cr, m.font.c_str(), CAIRO_FONT_SLANT_NORMAL, CAIRO_FONT_WEIGHT_NORMAL);
	cairo_set_font_size(cr, m.size);
	cairo_set_source_rgb(cr, (m.color & 255) / 255.0, (m.color >> 8 & 255) / 255.0, (m.color >> 16 & 255) / 255.0);
	cairo_move_to(cr, m.x * 72 / 254.0, m.y * 72 / 254.0);
	cairo_rotate(cr, -m.angle * M_PI / 180);
	cairo_show_text(cr, m.text.c_str());
	cairo_restore(cr);
}

// A job's page and margins in points, from the printer's paper size (DMPAPER), orientation and
// margins in tenths of a millimetre.
static Job pageOf(Printer* p)
{
	static const int sizes[][3] = { { 1, 2159, 2794 }, { 5, 2159, 3556 }, { 8, 2970, 4200 }, { 11, 1480, 2100 }, { 9, 2100, 2970 } };
	int i = 0;
	while (i < 4 && sizes[i][0] != p->cfg.paper)
		i++;
	Job job = { p, nullptr, nullptr, 0, 0, sizes[i][1] * 72 / 254.0, sizes[i][2] * 72 / 254.0, p->cfg.hmargin * 72 / 254.0, p->cfg.vmargin * 72 / 254.0 };
	if (p->cfg.orientation == 2)
		std::swap(job.width, job.height);
	return job;
}

// Prints the given number of pages; draw lays out one page inside the margins.
static int printPages(Printer* p, int pages, const std::function<void(Job&, int)>& draw)
{
	str name = param(p, "File Name"), dir = param(p, "File Location");
	if (name.empty())
		return fail("No output file name: set the \"File Name\" parameter", 0);
	if (name.size() < 4 || strcasecmp(name.c_str() + name.size() - 4, ".pdf"))
		name += ".pdf";
	if (!dir.empty())
		name = dir + "/" + name;
	Job job = pageOf(p);
	job.id = ++jobCount;
	job.surface = cairo_pdf_surface_create(name.c_str(), job.width, job.height);
	if (cairo_surface_status(job.surface))
	{
		cairo_surface_destroy(job.surface);
		return fail("Cannot write " + name, 0);
	}
	job.cr = cairo_create(job.surface);
	running = &job;
	for (int event : { enabledPre, startDocPre, startDocPost })
		sendEvent(job, event);
	for (; job.page < pages; job.page++)
	{
		sendEvent(job, startPage);
		if (!p->mark.above)
			drawWatermark(job);
		cairo_save(job.cr);
		cairo_rectangle(job.cr, job.left, job.top, job.width - 2 * job.left, job.height - 2 * job.top);
		cairo_clip(job.cr);
		draw(job, job.page);
		cairo_restore(job.cr);
		if (p->mark.above)
			drawWatermark(job);
		sendEvent(job, endPage);
		cairo_show_page(job.cr);
	}
	sendEvent(job, endDocPre);
	cairo_destroy(job.cr);
	cairo_surface_finish(job.surface);
	int status = cairo_surface_status(job.surface);
	cairo_surface_destroy(job.surface);
	running = nullptr;
	if (status)
		return fail("Cannot write " + name, 0);
	sendEvent(job, endDocPost);
	return 1;
}

API int BatchConvertEx(Printer* p, const char* file)
{
	std::ifstream in(file ? file : "");
	if (!p || !in)
		return fail(str("Cannot read ") + (file ? file : ""), 0);
	std::vector<str> lines;
	for (str line; std::getline(in, line);)
		lines.push_back(line.substr(0, line.find_last_not_of("\r") + 1));
	const double lineHeight = 12;
	Job page = pageOf(p);
	int perPage = std::max(1, (int)((page.height - 2 * page.top) / lineHeight));
	int pages = std::max<int>(1, (lines.size() + perPage - 1) / perPage);
	return printPages(p, pages, [&](Job& job, int n)
	{
		cairo_select_font_face(job.cr, "monospace", CAIRO_FONT_SLANT_NORMAL, CAIRO_FONT_WEIGHT_NORMAL);
		cairo_set_font_size(job.cr, 10);
		cairo_set_source_rgb(job.cr, 0, 0, 0);
		for (int i = 0; i < perPage && n * perPage + i < (int)lines.size(); i++)
		{
			cairo_move_to(job.cr, job.left, job.top + (i + 1) * lineHeight - 2);
			cairo_show_text(job.cr, lines[n * perPage + i].c_str());
		}
	});
}

API int SetWatermark(Printer* p, const char* text, const char* font, int size, int angle, int color, int x, int y, int above)
{
	if (!p)
		return 0;
	p->mark = { text ? text : "", font ? font : "", size, angle, color, x, y, above };
	return 1;
}

API int SetBookmark(Job* dc, int parent, const char* title)
{
	if (!dc || dc != running)
		return fail("Bookmarks can only be set on the DC of a running job", 0);
	str link = "page=" + std::to_string(dc->page + 1);
	return cairo_pdf_surface_add_outline(dc->surface, parent, title ? title : "", link.c_str(), (cairo_pdf_outline_flags_t)0);
}

// Documents: qpdf holds them; what a save is to apply is kept beside.

struct Doc
{
	QPDF pdf;
	int encryption = 0, permissions = 0, linearize = 0, optimize = 0;
	str owner, user;
};

static std::set<Doc*> docs;

static Doc* docOf(Doc* doc)
{
	return docs.count(doc) ? doc : nullptr;
}

API int DocOpen(Doc** handle, const char* file, const char* password)
{
	Doc* doc = new Doc;
	try
	{
		doc->pdf.setSuppressWarnings(true);
		doc->pdf.processFile(file ? file : "", password && *password ? password : nullptr);
	}
	catch (std::exception& e)
	{
		delete doc;
		return fail(e.what());
	}
	docs.insert(doc);
	*handle = doc;
	return 0;
}

// Runs work on open documents, turning a qpdf or poppler failure into -1 and a last error.
static int withDocs(Doc* doc, Doc* other, const std::function<int()>& work)
{
	if (!docOf(doc) || !docOf(other))
		return fail("The document is not open");
	try
	{
		return work();
	}
	catch (std::exception& e)
	{
		return fail(e.what());
	}
}

API int DocClose(Doc* doc)
{
	return withDocs(doc, doc, [&]
	{
		docs.erase(doc);
		delete doc;
		return 0;
	});
}

API int DocSave(Doc* doc, const char* file)
{
	return withDocs(doc, doc, [&]
	{
		QPDFWriter w(doc->pdf, file);
		bool p = doc->permissions & 4, m = doc->permissions & 8, c = doc->permissions & 16, a = doc->permissions & 32;
		if (doc->encryption == 1)
			w.setR2EncryptionParametersInsecure(doc->user.c_str(), doc->owner.c_str(), p, m, c, a);
		else if (doc->encryption == 2)
			w.setR3EncryptionParametersInsecure(doc->user.c_str(), doc->owner.c_str(), c, c, m, a, a, m, p ? qpdf_r3p_full : qpdf_r3p_none);
		w.setLinearization(doc->linearize);
		if (doc->optimize > 0)
			w.setObjectStreamMode(qpdf_o_generate);
		w.write();
		return 0;
	});
}

API int DocAppend(Doc* doc, Doc* src)
{
	return withDocs(doc, src, [&]
	{
		src->pdf.setImmediateCopyFrom(true);
		QPDFPageDocumentHelper pages(doc->pdf);
		for (auto& page : QPDFPageDocumentHelper(src->pdf).getAllPages())
			pages.addPage(page, false);
		return 0;
	});
}

API int DocMerge(Doc* doc, Doc* src, int repeat, int above)
{
	return withDocs(doc, src, [&]
	{
		src->pdf.setImmediateCopyFrom(true);
		auto pages = QPDFPageDocumentHelper(doc->pdf).getAllPages(), layers = QPDFPageDocumentHelper(src->pdf).getAllPages();
		for (size_t i = 0; i < pages.size() && (i < layers.size() || (repeat && layers.size())); i++)
		{
			QPDFPageObjectHelper& page = pages[i];
			QPDFObjectHandle form = doc->pdf.copyForeignObject(layers[i % layers.size()].getFormXObjectForPage());
			QPDFObjectHandle resources = page.getAttribute("/Resources", true);
			if (!resources.isDictionary())
				page.getObjectHandle().replaceKey("/Resources", resources = QPDFObjectHandle::newDictionary());
			if (!resources.getKey("/XObject").isDictionary())
				resources.replaceKey("/XObject", QPDFObjectHandle::newDictionary());
			int suffix = 0;
			str name = resources.getUniqueResourceName("/Fx", suffix);
			resources.getKey("/XObject").replaceKey(name, form);
			str content = page.placeFormXObject(form, name, page.getMediaBox().getArrayAsRectangle());
			if (above)
			{
				page.addPageContents(QPDFObjectHandle::newStream(&doc->pdf, "q\n"), true);
				content = "\nQ\n" + content;
			}
			page.addPageContents(QPDFObjectHandle::newStream(&doc->pdf, content), !above);
		}
		return 0;
	});
}

static int encrypt(Doc* doc, int kind, const char* owner, const char* user, int permissions)
{
	return withDocs(doc, doc, [&]
	{
		doc->encryption = kind;
		doc->owner = owner ? owner : "";
		doc->user = user ? user : "";
		doc->permissions = permissions;
		return 0;
	});
}

API int DocEncrypt(Doc* doc, const char* owner, const char* user, int permissions)
{
	return encrypt(doc, 1, owner, user, permissions);
}

API int DocEncrypt128(Doc* doc, const char* owner, const char* user, int permissions)
{
	return encrypt(doc, 2, owner, user, permissions);
}

API int DocLinearize(Doc* doc)
{
	return withDocs(doc, doc, [&] { return doc->linearize = 1, 0; });
}

API int DocOptimize(Doc* doc, int level)
{
	return withDocs(doc, doc, [&] { return doc->optimize = level, 0; });
}

// The document as it stands, unencrypted, for poppler.
static str bytesOf(Doc* doc)
{
	QPDFWriter w(doc->pdf);
	w.setOutputMemory();
	w.setPreserveEncryption(false);
	w.write();
	auto buffer = w.getBufferSharedPointer();
	return str((const char*)buffer->getBuffer(), buffer->getSize());
}

API int DocPrint(Doc* doc, const char* printer, int first, int last, int copies)
{
	return withDocs(doc, doc, [&]
	{
		auto it = printers.find(lower(printer));
		if (it == printers.end())
			return fail(str("No printer ") + (printer ? printer : "") + " was opened");
		str data = bytesOf(doc);
		GBytes* bytes = g_bytes_new_static(data.data(), data.size());
		PopplerDocument* pdf = poppler_document_new_from_bytes(bytes, nullptr, nullptr);
		g_bytes_unref(bytes);
		int count = pdf ? poppler_document_get_n_pages(pdf) : 0;
		int result = first < 1 || last > count || first > last ? fail("The pages are outside the document") : printPages(&it->second, (last - first + 1) * std::max(copies, 1), [&](Job& job, int n)
		{
			PopplerPage* page = poppler_document_get_page(pdf, first - 1 + n % (last - first + 1));
			double w, h;
			poppler_page_get_size(page, &w, &h);
			double aw = job.width - 2 * job.left, ah = job.height - 2 * job.top, scale = std::min(aw / w, ah / h);
			cairo_translate(job.cr, job.left + (aw - w * scale) / 2, job.top + (ah - h * scale) / 2);
			cairo_scale(job.cr, scale, scale);
			poppler_page_render_for_printing(page, job.cr);
			g_object_unref(page);
		}) ? 0 : -1;
		if (pdf)
			g_object_unref(pdf);
		return result;
	});
}

// Exports: each page's text in its physical layout, split into lines.

struct Text
{
	std::vector<std::vector<str>> pages;
	std::vector<double> heights;
};

static Text textOf(Doc* doc)
{
	str data = bytesOf(doc);
	std::unique_ptr<poppler::document> pdf(poppler::document::load_from_raw_data(data.data(), data.size()));
	Text text;
	for (int i = 0; pdf && i < pdf->pages(); i++)
	{
		std::unique_ptr<poppler::page> page(pdf->create_page(i));
		auto utf8 = page->text(poppler::rectf(), poppler::page::physical_layout).to_utf8();
		std::vector<str> lines(1);
		for (char c : utf8)
			if (c == '\n')
				lines.emplace_back();
			else if (c != '\r' && c != '\f')
				lines.back() += c;
		while (lines.size() > 1 && lines.back().empty())
			lines.pop_back();
		text.pages.push_back(lines);
		text.heights.push_back(page->page_rect().height());
	}
	return text;
}

// Page 1 goes to the given name, page n to the name with n before the extension.
static str pageFile(const str& file, int n)
{
	size_t dot = file.rfind('.'), slash = file.rfind('/');
	if (n == 1)
		return file;
	if (dot == str::npos || (slash != str::npos && dot < slash))
		dot = file.size();
	return file.substr(0, dot) + std::to_string(n) + file.substr(dot);
}

static str escapeXml(const str& s)
{
	str r;
	for (char c : s)
		r += c == '&' ? "&amp;" : c == '<' ? "&lt;" : c == '>' ? "&gt;" : c == '"' ? "&quot;" : str(1, c);
	return r;
}

static const std::regex spaces(" {2,}");

static int exportText(Doc* doc, const char* file, const std::function<bool(const Text&, const str&)>& write)
{
	return withDocs(doc, doc, [&] { return write(textOf(doc), file ? file : "") ? 0 : fail(str("Cannot write ") + (file ? file : "")); });
}

API int DocConvertToRTF(Doc* doc, const char* file, unsigned options, int useTabs)
{
	return exportText(doc, file, [&](const Text& text, const str& name)
	{
		std::ofstream out(name);
		bool rtf = options != 3;
		if (rtf)
			out << "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fmodern Courier New;}}\\f0\\fs20\n";
		for (size_t i = 0; i < text.pages.size(); i++)
		{
			if (i)
				out << (rtf ? "\\page\n" : "\f");
			for (str line : text.pages[i])
			{
				if (useTabs)
					line = std::regex_replace(line, spaces, "\t");
				if (!rtf)
				{
					out << line << "\n";
					continue;
				}
				for (const char* c = line.c_str(); *c; c = g_utf8_next_char(c))
				{
					gunichar u = g_utf8_get_char(c);
					if (u == '\t')
						out << "\\tab ";
					else if (u > 127)
						out << "\\u" << (int)(short)u << "?";
					else
						out << (strchr("\\{}", u) ? "\\" : "") << (char)u;
				}
				out << "\\par\n";
			}
		}
		if (rtf)
			out << "}\n";
		return (bool)out;
	});
}

API int DocConvertToHTML(Doc* doc, const char* file, unsigned options)
{
	return exportText(doc, file, [&](const Text& text, const str& name)
	{
		bool ok = true;
		double top = 0;
		std::ofstream out;
		for (size_t i = 0; i < text.pages.size(); i++)
		{
			if (i == 0 || options == 3)
			{
				out.close();
				out.open(pageFile(name, options == 3 ? i + 1 : 1));
				out << "<html><body>\n";
			}
			if (options == 1)
				out << "<div style=\"position:absolute;left:0;top:" << top << "pt\">";
			out << "<pre>";
			for (auto& line : text.pages[i])
				out << escapeXml(line) << "\n";
			out << "</pre>" << (options == 1 ? "</div>\n" : "\n");
			top += text.heights[i];
			if (i + 1 == text.pages.size() || options == 3)
			{
				out << "</body></html>\n";
				ok = ok && out;
			}
		}
		return ok && (bool)out;
	});
}

API int DocConvertToEXCEL(Doc* doc, const char* file, unsigned options)
{
	return exportText(doc, file, [&](const Text& text, const str& name)
	{
		std::ofstream out(name);
		out << "<?xml version=\"1.0\"?>\n<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n";
		for (size_t i = 0; i < text.pages.size(); i++)
		{
			if (i == 0 || options == 1)
				out << "<Worksheet ss:Name=\"" << (options == 1 ? "Page " : "Sheet") << i + 1 << "\"><Table>\n";
			for (auto& line : text.pages[i])
			{
				out << "<Row>";
				for (std::sregex_token_iterator cell(line.begin(), line.end(), spaces, -1), end; cell != end; ++cell)
					if (cell->length())
						out << "<Cell><Data ss:Type=\"String\">" << escapeXml(*cell) << "</Data></Cell>";
				out << "</Row>\n";
			}
			if (i + 1 == text.pages.size() || options == 1)
				out << "</Table></Worksheet>\n";
		}
		out << "</Workbook>\n";
		return (bool)out;
	});
}

API int DocConvertToJPEG(Doc* doc, const char* file, unsigned resolution, unsigned level)
{
	return withDocs(doc, doc, [&]
	{
		str data = bytesOf(doc);
		std::unique_ptr<poppler::document> pdf(poppler::document::load_from_raw_data(data.data(), data.size()));
		poppler::page_renderer renderer;
		renderer.set_render_hints(poppler::page_renderer::antialiasing | poppler::page_renderer::text_antialiasing);
		for (int i = 0; pdf && i < pdf->pages(); i++)
		{
			std::unique_ptr<poppler::page> page(pdf->create_page(i));
			poppler::image image = renderer.render_page(page.get(), resolution, resolution);
			str name = pageFile(file ? file : "", i + 1);
			FILE* out = fopen(name.c_str(), "wb");
			if (!out || !image.is_valid())
				return out && fclose(out), fail("Cannot write " + name);
			jpeg_compress_struct jpeg;
			jpeg_error_mgr errors;
			jpeg.err = jpeg_std_error(&errors);
			jpeg_create_compress(&jpeg);
			jpeg_stdio_dest(&jpeg, out);
			jpeg.image_width = image.width();
			jpeg.image_height = image.height();
			jpeg.input_components = 4;
			jpeg.in_color_space = JCS_EXT_BGRA;
			jpeg_set_defaults(&jpeg);
			jpeg_set_quality(&jpeg, 10 * level, TRUE);
			jpeg_start_compress(&jpeg, TRUE);
			for (int y = 0; y < image.height(); y++)
			{
				JSAMPROW row = (JSAMPROW)image.const_data() + y * image.bytes_per_row();
				jpeg_write_scanlines(&jpeg, &row, 1);
			}
			jpeg_finish_compress(&jpeg);
			jpeg_destroy_compress(&jpeg);
			fclose(out);
		}
		return pdf ? 0 : fail("Cannot read the document");
	});
}
